// Stand-in back end, device area: this device's serial number, its registration under a client,
// sync and remote services, clients and the device's day sessions, seeded from seed.json.
using System.Text.Json;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Eventos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Servicos;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;

namespace Solribex.StandIn
{
    public sealed partial class StandInBackEnd
    {
        private sealed record ContaCliente(Cliente Cliente, string Senha);

        private readonly List<ContaCliente> clientes = [];
        private string numeroSerie = string.Empty;
        /// <summary>This device's record, once it is registered under a client.</summary>
        private Dispositivo? dispositivo;
        private int proximoDispositivo = 100;
        private readonly List<SessaoDoDispositivo> sessoes = [];

        partial void RegistrarDispositivos()
        {
            var seedDispositivo = seed.GetProperty("dispositivo");
            numeroSerie = seedDispositivo.GetProperty("numeroSerie").GetString()!;
            foreach (var c in seed.GetProperty("clientes").EnumerateArray())
            {
                var nomes = c.GetProperty("planejamentos").EnumerateArray().Select(p => p.GetString()!).ToArray();
                var cliente = new Cliente(new IdentidadeCliente(c.GetProperty("identidade").GetInt32()), c.GetProperty("nome").GetString()!,
                    c.GetProperty("email").GetString()!, Enum.Parse<TipoEmpresa>(c.GetProperty("tipoEmpresa").GetString()!),
                    new NomeDosPlanejamentos(nomes[0], nomes[1], nomes[2], nomes[3], nomes[4], nomes[5], nomes[6], nomes[7]));
                clientes.Add(new ContaCliente(cliente, c.GetProperty("senha").GetString()!));
            }

            Handle<InicializarSincronizacao, AvisosDispositivo>(m =>
            {
                Publicar(new SincronizacaoInicializada(dispositivo?.Identidade ?? IdentidadeDispositivo.Nenhum, !m.Habilitar));
                return AvisosDispositivo.NenhumErro;
            });
            Handle<AlterarSincronizacao, AvisosDispositivo>(m =>
            {
                if (dispositivo?.Identidade != m.Solicitante) return AvisosDispositivo.DispositivoNaoEncontrado;
                var status = new StatusSincronizacao(m.Solicitante, m.Habilitada, m.Habilitada, m.Habilitada && (m.EnviarComandos || m.ReceberComandos),
                    0, 0, 0, 0, 0, 0);
                Publicar(new StatusSincronizacaoAtualizado(status));
                return AvisosDispositivo.NenhumErro;
            });
            Handle<AlterarServicosDisponiveis, AvisosDispositivo>(m =>
            {
                if (dispositivo?.Identidade != m.IdentidadeDispositivo) return AvisosDispositivo.DispositivoNaoEncontrado;
                dispositivo = dispositivo with { ServicosDisponiveis = m.Ligado ? m.ServicosDisponiveis : new ServicosDisponiveis() };
                Publicar(new ServicosDisponiveisInformado(m.IdentidadeDispositivo, m.Ligado));
                return AvisosDispositivo.NenhumErro;
            });
            Handle<ObterNumeroSerieDoDispositivo, Result<NumeroSerieDoDispositivo, AvisosDispositivo>>(_ =>
                Result<NumeroSerieDoDispositivo, AvisosDispositivo>.Success(new NumeroSerieDoDispositivo(numeroSerie, dispositivo?.IdentidadeCliente)));
            Handle<ObterClientePorEmail, Result<IdentidadeCliente, AvisosCliente>>(m =>
                clientes.FirstOrDefault(c => c.Cliente.Email == m.Email && c.Senha == m.Senha) is { } conta
                    ? Result<IdentidadeCliente, AvisosCliente>.Success(conta.Cliente.Identidade)
                    : Result<IdentidadeCliente, AvisosCliente>.Failure(AvisosCliente.ClienteNaoEncontrado));
            Handle<ObterCliente, Result<Cliente, AvisosCliente>>(m =>
                clientes.FirstOrDefault(c => c.Cliente.Identidade == m.Identidade) is { } conta
                    ? Result<Cliente, AvisosCliente>.Success(conta.Cliente)
                    : Result<Cliente, AvisosCliente>.Failure(AvisosCliente.ClienteNaoEncontrado));
            Handle<CadastrarDispositivo, AvisosDispositivo>(m =>
            {
                if (clientes.All(c => c.Cliente.Identidade != m.IdentidadeCliente)) return AvisosDispositivo.ClienteNaoEncontrado;
                if (m.Dispositivo.NumeroSerie != numeroSerie) return AvisosDispositivo.DispositivoNaoEncontrado;
                if (dispositivo != null) return AvisosDispositivo.DispositivoJaCadastrado;
                dispositivo = m.Dispositivo with { Identidade = new IdentidadeDispositivo(proximoDispositivo++), IdentidadeCliente = m.IdentidadeCliente };
                Publicar(new MensagemDispositivoRecebida(dispositivo.Identidade, IdentidadeDispositivo.Servidor, nameof(CadastrarDispositivo)));
                return AvisosDispositivo.NenhumErro;
            });
            Handle<ObterInformacoesDispositivoPorNumeroSerie, Result<InformacoesDispositivo, AvisosDispositivo>>(m =>
                dispositivo != null && dispositivo.NumeroSerie == m.NumeroSerie && dispositivo.IdentidadeCliente == m.IdentidadeCliente
                    ? Result<InformacoesDispositivo, AvisosDispositivo>.Success(Informacoes(dispositivo))
                    : Result<InformacoesDispositivo, AvisosDispositivo>.Failure(AvisosDispositivo.DispositivoNaoEncontrado));
            Handle<ConsultarInformacoesDispositivo, Result<InformacoesDispositivo, AvisosDispositivo>>(_ =>
                dispositivo != null
                    ? Result<InformacoesDispositivo, AvisosDispositivo>.Success(Informacoes(dispositivo))
                    : Result<InformacoesDispositivo, AvisosDispositivo>.Failure(AvisosDispositivo.DispositivoNaoEncontrado));
            Handle<ObterDispositivo, Result<Dispositivo, AvisosDispositivo>>(m =>
                dispositivo != null && dispositivo.Identidade == m.Identidade
                    ? Result<Dispositivo, AvisosDispositivo>.Success(dispositivo)
                    : Result<Dispositivo, AvisosDispositivo>.Failure(AvisosDispositivo.DispositivoNaoEncontrado));
            Handle<ObterSessaoDoDispositivo, Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>>(m =>
                (m.Identidade == null ? sessoes.LastOrDefault() : sessoes.FirstOrDefault(s => s.Identidade == m.Identidade)) is { } sessao
                    ? Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>.Success(sessao)
                    : Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>.Failure(AvisosSessaoDoDispositivo.SessaoNaoEncontrada));
            Handle<IniciarSessaoDoDispositivo, AvisosSessaoDoDispositivo>(m =>
            {
                if (sessoes.Any(s => s.Identidade == m.Identidade)) return AvisosSessaoDoDispositivo.SessaoJaIniciada;
                sessoes.Add(new SessaoDoDispositivo(m.Identidade, DateTime.Now));
                return AvisosSessaoDoDispositivo.NenhumErro;
            });
        }

        /// <summary>The device's information as registered; its company type is the device's own, not the client's.</summary>
        private InformacoesDispositivo Informacoes(Dispositivo d) => new(d.Identidade, d.IdentidadeCliente, d.NumeroSerie, TipoEmpresa.Nenhum);

        /// <summary>Keeps the port name of one of the device's three electronics links (0, 1 or 2).</summary>
        private void GuardarNomeRedeEletronica(int rede, string porta)
        {
            if (dispositivo == null) return;
            dispositivo = rede switch
            {
                0 => dispositivo with { NomeRedeEletronica0 = porta },
                1 => dispositivo with { NomeRedeEletronica1 = porta },
                _ => dispositivo with { NomeRedeEletronica2 = porta },
            };
        }
    }
}
