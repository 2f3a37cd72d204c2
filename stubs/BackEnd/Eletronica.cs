// Stand-in for the machine's electronics and the back-end service that talks to them: the boards
// wired to each of the device's three serial links (the "eletronica" section of seed.json, keyed by
// link, with the baud rate the boards answer at), opening and closing the links, which registers the
// boards that answer for the device, and reading and configuring the registered boards. A board keeps
// its configuration in its own memory, so closing a link forgets the registration, not the settings.
using System.Text.Json;
using System.Text.Json.Serialization;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle.Eventos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;

namespace Solribex.StandIn
{
    public sealed partial class StandInBackEnd
    {
        private static readonly JsonSerializerOptions opcoesEletronica =
            new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

        /// <summary>Each kind of board by its type name, as the seed names it.</summary>
        private readonly Dictionary<string, ITipoPlaca> tiposPlaca = [];

        /// <summary>The boards wired to each link and the baud rate they answer at.</summary>
        private readonly Dictionary<RedeDispositivo.Tipo, (uint Baudrate, List<Placa> Placas)> redesFisicas = [];

        /// <summary>The links each device has open, with the boards that answered when it opened them.</summary>
        private readonly Dictionary<(IdentidadeDispositivo Dispositivo, RedeDispositivo.Tipo Rede), List<Placa>> redesConectadas = [];

        /// <summary>A board on a wire; Estado is its current record (TrcBotao, CecControle, ...), replaced when it is configured.</summary>
        private sealed class Placa(object estado)
        {
            public object Estado { get; set; } = estado;
        }

        private interface ITipoPlaca
        {
            Placa LerSeed(JsonElement placa);
            EventMessage Cadastrada(Placa placa);
        }

        partial void RegistrarEletronica()
        {
            var trcBotao = new TipoPlaca<TrcBotao, ConfiguracaoTrcBotao, AvisosTrcBotao>(
                this, (m, n, c) => new TrcBotao(m, c.Identidade, n, c), (p, c) => p with { IdentidadeTrcBotao = c.Identidade, Configuracao = c },
                p => p.IdentidadeMicrocontrolador, c => c.Identidade != null, p => new TrcBotaoCadastrada(p), p => new TrcBotaoAlterada(p),
                AvisosTrcBotao.MicrocontroladorNaoEncontrado, AvisosTrcBotao.ConfiguracaoInvalida, AvisosTrcBotao.AplicadaConfiguracaoComSucesso);
            tiposPlaca["TrcBotao"] = trcBotao;
            Handle<ObterTodasTrcBotao, Result<TrcBotao[], AvisosTrcBotao>>(m => trcBotao.Todas(m.IdentidadeDispositivo));
            Handle<ObterTrcBotao, Result<TrcBotao, AvisosTrcBotao>>(m => trcBotao.Obter(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador));
            Handle<ConfigurarTrcBotao, AvisosTrcBotao>(m => trcBotao.Configurar(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador, m.Configuracao));

            var trcControle = new TipoPlaca<TrcControle, ConfiguracaoTrcControle, AvisosTrcControle>(
                this, (m, n, c) => new TrcControle(m, c.Identidade, n, c), (p, c) => p with { IdentidadeTrcControle = c.Identidade, Configuracao = c },
                p => p.IdentidadeMicrocontrolador, c => c.Identidade != null, p => new TrcControleCadastrada(p), p => new TrcControleAlterada(p),
                AvisosTrcControle.MicrocontroladorNaoEncontrado, AvisosTrcControle.ConfiguracaoInvalida, AvisosTrcControle.AplicadaConfiguracaoComSucesso);
            tiposPlaca["TrcControle"] = trcControle;
            Handle<ObterTodasTrcControle, Result<TrcControle[], AvisosTrcControle>>(m => trcControle.Todas(m.IdentidadeDispositivo));
            Handle<ObterTrcControle, Result<TrcControle, AvisosTrcControle>>(m => trcControle.Obter(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador));
            Handle<ConfigurarTrcControle, AvisosTrcControle>(m => trcControle.Configurar(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador, m.Configuracao));

            var cecControle = new TipoPlaca<CecControle, ConfiguracaoCecControle, AvisosCecControle>(
                this, (m, n, c) => new CecControle(m, c.Identidade, n, c), (p, c) => p with { IdentidadeCecControle = c.Identidade, Configuracao = c },
                p => p.IdentidadeMicrocontrolador, c => c.Identidade != null, p => new CecControleCadastrada(p), p => new CecControleAlterada(p),
                AvisosCecControle.MicrocontroladorNaoEncontrado, AvisosCecControle.ConfiguracaoInvalida, AvisosCecControle.AplicadaConfiguracaoComSucesso);
            tiposPlaca["CecControle"] = cecControle;
            Handle<ObterTodasCecControle, Result<CecControle[], AvisosCecControle>>(m => cecControle.Todas(m.IdentidadeDispositivo));
            Handle<ObterCecControle, Result<CecControle, AvisosCecControle>>(m => cecControle.Obter(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador));
            Handle<ConfigurarCecControle, AvisosCecControle>(m => cecControle.Configurar(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador, m.Configuracao));

            var grvTransmissao = new TipoPlaca<GrvTransmissao, ConfiguracaoGrvTransmissao, AvisosGrvTransmissao>(
                this, (m, n, c) => new GrvTransmissao(m, c.Identidade, n, c), (p, c) => p with { IdentidadeGrvTransmissao = c.Identidade, Configuracao = c },
                p => p.IdentidadeMicrocontrolador, c => c.Identidade != null, p => new GrvTransmissaoCadastrada(p), p => new GrvTransmissaoAlterada(p),
                AvisosGrvTransmissao.MicrocontroladorNaoEncontrado, AvisosGrvTransmissao.ConfiguracaoInvalida, AvisosGrvTransmissao.AplicadaConfiguracaoComSucesso);
            tiposPlaca["GrvTransmissao"] = grvTransmissao;
            Handle<ObterTodasGrvTransmissao, Result<GrvTransmissao[], AvisosGrvTransmissao>>(m => grvTransmissao.Todas(m.IdentidadeDispositivo));
            Handle<ObterGrvTransmissao, Result<GrvTransmissao, AvisosGrvTransmissao>>(m => grvTransmissao.Obter(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador));
            Handle<ConfigurarGrvTransmissao, AvisosGrvTransmissao>(m => grvTransmissao.Configurar(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador, m.Configuracao));

            var grvControle = new TipoPlaca<GrvControle, ConfiguracaoGrvControle, AvisosGrvControle>(
                this, (m, n, c) => new GrvControle(m, c.Identidade, n, c), (p, c) => p with { IdentidadeGrvControle = c.Identidade, Configuracao = c },
                p => p.IdentidadeMicrocontrolador, c => c.Identidade != null, p => new GrvControleCadastrada(p), p => new GrvControleAlterada(p),
                AvisosGrvControle.MicrocontroladorNaoEncontrado, AvisosGrvControle.ConfiguracaoInvalida, AvisosGrvControle.AplicadaConfiguracaoComSucesso);
            tiposPlaca["GrvControle"] = grvControle;
            Handle<ObterTodasGrvControle, Result<GrvControle[], AvisosGrvControle>>(m => grvControle.Todas(m.IdentidadeDispositivo));
            Handle<ObterGrvControle, Result<GrvControle, AvisosGrvControle>>(m => grvControle.Obter(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador));
            Handle<ConfigurarGrvControle, AvisosGrvControle>(m => grvControle.Configurar(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador, m.Configuracao));

            var vrpTransmissao = new TipoPlaca<VrpTransmissao, ConfiguracaoVrpTransmissao, AvisosVrpTransmissao>(
                this, (m, n, c) => new VrpTransmissao(m, c.Identidade, n, c), (p, c) => p with { IdentidadeVrpTransmissao = c.Identidade, Configuracao = c },
                p => p.IdentidadeMicrocontrolador, c => c.Identidade != null, p => new VrpTransmissaoCadastrada(p), p => new VrpTransmissaoAlterada(p),
                AvisosVrpTransmissao.MicrocontroladorNaoEncontrado, AvisosVrpTransmissao.ConfiguracaoInvalida, AvisosVrpTransmissao.AplicadaConfiguracaoComSucesso);
            tiposPlaca["VrpTransmissao"] = vrpTransmissao;
            Handle<ObterTodosVrpTransmissao, Result<VrpTransmissao[], AvisosVrpTransmissao>>(m => vrpTransmissao.Todas(m.IdentidadeDispositivo));
            Handle<ObterVrpTransmissao, Result<VrpTransmissao, AvisosVrpTransmissao>>(m => vrpTransmissao.Obter(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador));
            Handle<ConfigurarVrpTransmissao, AvisosVrpTransmissao>(m => vrpTransmissao.Configurar(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador, m.Configuracao));

            var vrpControle = new TipoPlaca<VrpControle, ConfiguracaoVrpControle, AvisosVrpControle>(
                this, (m, n, c) => new VrpControle(m, c.Identidade, n, c), (p, c) => p with { IdentidadeVrpControle = c.Identidade, Configuracao = c },
                p => p.IdentidadeMicrocontrolador, c => c.Identidade != null, p => new VrpControleCadastrada(p), p => new VrpControleAlterada(p),
                AvisosVrpControle.MicrocontroladorNaoEncontrado, AvisosVrpControle.ConfiguracaoInvalida, AvisosVrpControle.AplicadaConfiguracaoComSucesso);
            tiposPlaca["VrpControle"] = vrpControle;
            Handle<ObterTodosVrpControle, Result<VrpControle[], AvisosVrpControle>>(m => vrpControle.Todas(m.IdentidadeDispositivo));
            Handle<ObterVrpControle, Result<VrpControle, AvisosVrpControle>>(m => vrpControle.Obter(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador));
            Handle<ConfigurarVrpControle, AvisosVrpControle>(m => vrpControle.Configurar(m.IdentidadeDispositivo, m.IdentidadeMicrocontrolador, m.Configuracao));

            if (seed.TryGetProperty("eletronica", out var eletronica))
            {
                foreach (var rede in eletronica.EnumerateObject())
                {
                    var placas = rede.Value.GetProperty("placas").EnumerateArray()
                        .Select(p => tiposPlaca[p.GetProperty("tipo").GetString()].LerSeed(p)).ToList();
                    redesFisicas[Enum.Parse<RedeDispositivo.Tipo>(rede.Name)] = (rede.Value.GetProperty("baudrate").GetUInt32(), placas);
                }
            }

            Handle<ConectarRedeEletronica, AvisosSessaoDoDispositivo>(m =>
            {
                var rede = m.Rede.Valor;
                // Only the boards wired to the link that answer at the chosen rate are found.
                var respondem = m.CadastrarMicrocontroladores && redesFisicas.TryGetValue(rede, out var fisica) && fisica.Baudrate == m.Baudrate
                    ? fisica.Placas.ToList()
                    : [];
                redesConectadas[(m.IdentidadeDispositivo, rede)] = respondem;
                GuardarNomeRedeEletronica((int)rede, m.Porta);
                foreach (var placa in respondem)
                    Publicar(tiposPlaca.Values.Select(t => t.Cadastrada(placa)).First(e => e != null));
                return AvisosSessaoDoDispositivo.Nenhum;
            });

            Handle<DesconectarRedeEletronica, AvisosSessaoDoDispositivo>(m =>
            {
                redesConectadas.Remove((m.IdentidadeDispositivo, m.Rede.Valor));
                return AvisosSessaoDoDispositivo.Nenhum;
            });
        }

        /// <summary>The boards registered for the device on its open links, link by link.</summary>
        private IEnumerable<Placa> PlacasRegistradas(IdentidadeDispositivo dispositivo)
            => redesConectadas.Where(c => c.Key.Dispositivo == dispositivo).OrderBy(c => c.Key.Rede).SelectMany(c => c.Value);

        /// <summary>What goes over the wire is a copy: the screen's later edits do not reach the board.</summary>
        private static T CopiaEletronica<T>(T valor)
            => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(valor, opcoesEletronica), opcoesEletronica);

        /// <summary>One kind of board: how it is made from the seed, takes a configuration, and is announced.</summary>
        private sealed class TipoPlaca<TPlaca, TConfiguracao, TAvisos>(
            StandInBackEnd backEnd,
            Func<IdentidadeMicrocontrolador, string, TConfiguracao, TPlaca> criar,
            Func<TPlaca, TConfiguracao, TPlaca> configurar,
            Func<TPlaca, IdentidadeMicrocontrolador> microcontrolador,
            Func<TConfiguracao, bool> valida,
            Func<TPlaca, EventMessage> cadastrada,
            Func<TPlaca, EventMessage> alterada,
            TAvisos naoEncontrado,
            TAvisos invalida,
            TAvisos aplicada) : ITipoPlaca
            where TPlaca : class
            where TConfiguracao : class
        {
            public Placa LerSeed(JsonElement placa) => new(criar(
                new IdentidadeMicrocontrolador(placa.GetProperty("numeroSerie").GetUInt32()),
                placa.GetProperty("nome").GetString(),
                placa.GetProperty("configuracao").Deserialize<TConfiguracao>(opcoesEletronica)));

            public EventMessage Cadastrada(Placa placa) => placa.Estado is TPlaca p ? cadastrada(CopiaEletronica(p)) : null;

            public Result<TPlaca[], TAvisos> Todas(IdentidadeDispositivo dispositivo)
                => Result<TPlaca[], TAvisos>.Success(backEnd.PlacasRegistradas(dispositivo).Select(p => p.Estado).OfType<TPlaca>().Select(CopiaEletronica).ToArray());

            public Result<TPlaca, TAvisos> Obter(IdentidadeDispositivo dispositivo, IdentidadeMicrocontrolador identidade)
                => Achar(dispositivo, identidade) is { } placa
                    ? Result<TPlaca, TAvisos>.Success(CopiaEletronica((TPlaca)placa.Estado))
                    : Result<TPlaca, TAvisos>.Failure(naoEncontrado);

            public TAvisos Configurar(IdentidadeDispositivo dispositivo, IdentidadeMicrocontrolador identidade, TConfiguracao configuracao)
            {
                if (Achar(dispositivo, identidade) is not { } placa)
                    return naoEncontrado;
                if (configuracao == null || !valida(configuracao))
                    return invalida;
                var nova = configurar((TPlaca)placa.Estado, CopiaEletronica(configuracao));
                placa.Estado = nova;
                backEnd.Publicar(alterada(CopiaEletronica(nova)));
                return aplicada;
            }

            private Placa Achar(IdentidadeDispositivo dispositivo, IdentidadeMicrocontrolador identidade)
                => backEnd.PlacasRegistradas(dispositivo).FirstOrDefault(p => p.Estado is TPlaca t && microcontrolador(t) == identidade);
        }
    }
}
