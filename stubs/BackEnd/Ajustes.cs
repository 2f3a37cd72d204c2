// Stand-in back end, settings area: each device's application records (default configuration and
// GPS parameters), its controller records (position-sensor component, implement offset, sections)
// and the position sensors behind those components, kept in memory. A record is not found until
// ObterOuInicializar has made it with the defaults; Alterar and Configurar store what they are given.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.StandIn
{
    public sealed partial class StandInBackEnd
    {
        private readonly Dictionary<IdentidadeDispositivoAplicativo, DispositivoAplicativo> dispositivosAplicativo = [];
        private readonly Dictionary<IdentidadeDispositivoControlando, DispositivoControlando> dispositivosControlando = [];
        /// <summary>The configuration of each position-sensor component: a plain or a precise sensor's.</summary>
        private readonly Dictionary<IdentidadeComponente, object> sensoresPosicao = [];
        private int proximoComponente = 1;

        partial void RegistrarAjustes()
        {
            Handle<ObterDispositivoAplicativo, Result<DispositivoAplicativo, AvisosDispositivoAplicativo>>(m =>
                dispositivosAplicativo.TryGetValue(m.Identidade, out var registro)
                    ? Result<DispositivoAplicativo, AvisosDispositivoAplicativo>.Success(registro with { })
                    : Result<DispositivoAplicativo, AvisosDispositivoAplicativo>.Failure(AvisosDispositivoAplicativo.DispositivoAplicativoNaoEncontrado));
            Handle<ObterOuInicializarDispositivoAplicativo, Result<DispositivoAplicativo, AvisosDispositivoAplicativo>>(m =>
            {
                if (!AplicativoConhecido(m.Identidade))
                    return Result<DispositivoAplicativo, AvisosDispositivoAplicativo>.Failure(AvisosDispositivoAplicativo.IdAplicativoDesconhecido);
                if (!dispositivosAplicativo.TryGetValue(m.Identidade, out var registro))
                {
                    // A new record starts at the application's first configuration and without parameters.
                    registro = new DispositivoAplicativo(m.Identidade, new IdentidadeConfiguracaoAplicativo(m.Identidade.IdentidadeAplicativo, 1), null);
                    dispositivosAplicativo[m.Identidade] = registro;
                }
                return Result<DispositivoAplicativo, AvisosDispositivoAplicativo>.Success(registro with { });
            });
            Handle<AlterarDispositivoAplicativo, AvisosDispositivoAplicativo>(m =>
            {
                var identidade = m.DispositivoAplicativo.Identidade;
                if (!dispositivosAplicativo.ContainsKey(identidade)) return AvisosDispositivoAplicativo.DispositivoAplicativoNaoEncontrado;
                dispositivosAplicativo[identidade] = m.DispositivoAplicativo with { };
                return AvisosDispositivoAplicativo.OK;
            });

            Handle<ObterDispositivoControlando, Result<DispositivoControlando, AvisosDispositivoControlando>>(m =>
                dispositivosControlando.TryGetValue(m.Identidade, out var registro)
                    ? Result<DispositivoControlando, AvisosDispositivoControlando>.Success(Copia(registro))
                    : Result<DispositivoControlando, AvisosDispositivoControlando>.Failure(AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado));
            Handle<ObterOuInicializarDispositivoControlando, Result<DispositivoControlando, AvisosDispositivoControlando>>(m =>
            {
                if (!dispositivosControlando.TryGetValue(m.Identidade, out var registro))
                {
                    registro = new DispositivoControlando(m.Identidade, new ComponenteTeorico(NovoSensorPosicao(m.Identidade)),
                        PositionUtm2D.Zero, [new Secao(new Metre(1))]);
                    dispositivosControlando[m.Identidade] = registro;
                }
                return Result<DispositivoControlando, AvisosDispositivoControlando>.Success(Copia(registro));
            });
            Handle<AlterarDispositivoControlando, AvisosDispositivoControlando>(m =>
            {
                var identidade = m.DispositivoControlando.Identidade;
                if (!dispositivosControlando.ContainsKey(identidade)) return AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado;
                dispositivosControlando[identidade] = Copia(m.DispositivoControlando);
                return AvisosDispositivoControlando.Ok;
            });

            Handle<ObterSensorPosicao, Result<SensorPosicao, AvisosSensorPosicao>>(m =>
                sensoresPosicao.GetValueOrDefault(m.Identidade) is ConfiguracaoSensorPosicao configuracao
                    ? Result<SensorPosicao, AvisosSensorPosicao>.Success(new SensorPosicao(m.Identidade, configuracao))
                    : Result<SensorPosicao, AvisosSensorPosicao>.Failure(AvisosSensorPosicao.SensorPosicaoNaoEncontrado));
            Handle<ObterSensorPosicaoPreciso, Result<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>>(m =>
                sensoresPosicao.GetValueOrDefault(m.Identidade) is ConfiguracaoSensorPosicaoPreciso configuracao
                    ? Result<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>.Success(new SensorPosicaoPreciso(m.Identidade, configuracao))
                    : Result<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>.Failure(AvisosSensorPosicaoPreciso.SensorPosicaoPrecisoNaoEncontrado));
            Handle<ConfigurarSensorPosicao, AvisosSensorPosicao>(m =>
            {
                if (sensoresPosicao.GetValueOrDefault(m.Identidade) is not ConfiguracaoSensorPosicao) return AvisosSensorPosicao.SensorPosicaoNaoEncontrado;
                sensoresPosicao[m.Identidade] = m.Configuracao;
                return AvisosSensorPosicao.Ok;
            });
            Handle<ConfigurarSensorPosicaoPreciso, AvisosSensorPosicaoPreciso>(m =>
            {
                if (sensoresPosicao.GetValueOrDefault(m.Identidade) is not ConfiguracaoSensorPosicaoPreciso) return AvisosSensorPosicaoPreciso.SensorPosicaoPrecisoNaoEncontrado;
                sensoresPosicao[m.Identidade] = m.Configuracao;
                return AvisosSensorPosicaoPreciso.Ok;
            });
        }

        private static bool AplicativoConhecido(IdentidadeDispositivoAplicativo identidade) =>
            new[]
            {
                FabricaIdentidadeAplicativo.Fertilizacao, FabricaIdentidadeAplicativo.Pulverizacao, FabricaIdentidadeAplicativo.Silvicultura,
                FabricaIdentidadeAplicativo.Sprayer, FabricaIdentidadeAplicativo.Spreader, FabricaIdentidadeAplicativo.Veiculo,
                FabricaIdentidadeAplicativo.ColheitaFlorestal
            }.Contains(identidade.IdentidadeAplicativo);

        /// <summary>
        /// Makes the position sensor of a new controller: the vehicle's guidance has a precise (RTK)
        /// receiver, the implements' controllers a plain one. Both start with no antenna offset, filters
        /// at 0.5, 10 Hz and a minimum speed of 1 km/h.
        /// </summary>
        private IdentidadeComponente NovoSensorPosicao(IdentidadeDispositivoControlando controlador)
        {
            var componente = new IdentidadeComponente(proximoComponente++);
            sensoresPosicao[componente] = controlador.IdentidadeTipoControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo
                ? new ConfiguracaoSensorPosicaoPreciso(TipoSensorPosicao.AntenaRtk, 10, PositionUtm2D.Zero, 0.5f, 0.5f, new KilometrePerHour(1))
                : new ConfiguracaoSensorPosicao(TipoSensorPosicao.AntenaGpsGlonass, 10, PositionUtm2D.Zero, 0.5f, 0.5f, new KilometrePerHour(1));
            return componente;
        }

        /// <summary>A copy, so that a screen changing what it got does not change the stored record.</summary>
        private static DispositivoControlando Copia(DispositivoControlando registro) => registro with { Secoes = [.. registro.Secoes] };
    }
}
