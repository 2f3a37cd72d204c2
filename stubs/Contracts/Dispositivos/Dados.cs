// Stand-in for the maker's message contracts (device, client and session data): the shapes the
// module reads and writes, as plain records that round-trip through System.Text.Json.
namespace Solribex.Dominio.Mensagens.ModuloCapacidade.Dados
{
    public sealed record IdentidadeCliente(int Valor);

    public sealed record IdentidadeDispositivo(int Valor)
    {
        public IdentidadeDispositivo() : this(0) { }

        public static IdentidadeDispositivo Nenhum { get; } = new(0);
        public static IdentidadeDispositivo Servidor { get; } = new(1);
    }
}

namespace Solribex.Dominio.Mensagens.ModuloOperacao
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Mathematics.Model.TimeDate;

    /// <summary>A device's session of one day.</summary>
    public sealed record IdentidadeSessaoDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo, SolribexEpochDate Data);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados
{
    public sealed record IdentidadeAplicativo(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Servicos;

    /// <summary>This device's serial number and, once it is registered, its client.</summary>
    public sealed record NumeroSerieDoDispositivo(string NumeroSerie, IdentidadeCliente? IdentidadeCliente);

    public sealed class InformacoesDispositivo(IdentidadeDispositivo identidade, IdentidadeCliente identidadeCliente, string numeroSerie, TipoEmpresa tipoEmpresa)
    {
        public IdentidadeDispositivo Identidade { get; } = identidade;
        public IdentidadeCliente IdentidadeCliente { get; } = identidadeCliente;
        public string NumeroSerie { get; } = numeroSerie;
        public TipoEmpresa TipoEmpresa { get; set; } = tipoEmpresa;
    }

    public sealed record EnderecoDispositivo(int Valor);

    public sealed record EnderecoRedeDispositivo(string Endereco = "");

    public sealed record TipoDispositivo(TipoDispositivo.Tipo Valor)
    {
        public enum Tipo
        {
            Maquina,
            Servidor
        }
    }

    /// <summary>A device's record; the names of its three electronics links and its GPS link are kept with it.</summary>
    public sealed record Dispositivo(
        IdentidadeDispositivo Identidade, IdentidadeCliente IdentidadeCliente, string NumeroSerie, string Nome, string Senha, string Email,
        EnderecoDispositivo Endereco,
        string NomeRedeEletronica0, bool RedeEletronica0Ativa, string NomeRedeEletronica1, bool RedeEletronica1Ativa,
        string NomeRedeEletronica2, bool RedeEletronica2Ativa, string NomeRedeGps, bool RedeGpsAtiva,
        EnderecoRedeDispositivo EnderecoRede, ServicosDisponiveis ServicosDisponiveis, bool Ativo, TipoDispositivo TipoDispositivo,
        IdentidadeAplicativo IdentidadeAplicativo, string? Observacao);

    public sealed record StatusSincronizacao(
        IdentidadeDispositivo IdentidadeDispositivo, bool Habilitada, bool Conectada, bool Sincronizando,
        int ComandosEnviados, int ComandosRecebidos, int EventosEnviados, int EventosRecebidos, int Pendentes, int Falhas);

    /// <summary>Timings of one sync round trip.</summary>
    public sealed record TesteSincronizacao(
        Mathematics.Model.TimeDate.SolribexEpochTime OrigemEnvioBus,
        Mathematics.Model.TimeDate.SolribexEpochTime OrigemHandlerComandoBegin, Mathematics.Model.TimeDate.SolribexEpochTime OrigemHandlerComandoEnd,
        Mathematics.Model.TimeDate.SolribexEpochTime ServidorHandlerComandoBegin, Mathematics.Model.TimeDate.SolribexEpochTime ServidorHandlerComandoEnd,
        Mathematics.Model.TimeDate.SolribexEpochTime ClienteHandlerComandoBegin, Mathematics.Model.TimeDate.SolribexEpochTime ClienteHandlerComandoEnd);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Servicos
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;

    /// <summary>The remote services a device offers; none when made without arguments.</summary>
    public sealed record ServicosDisponiveis(ServicosDisponiveis.Tipo Servicos, InformacaoSerializada Parametros)
    {
        public ServicosDisponiveis() : this(Tipo.Nenhum, InformacaoSerializada.Null) { }

        [Flags]
        public enum Tipo
        {
            Nenhum = 0,
            Rport = 1
        }
    }

    public sealed class AlterarServicosDisponiveis(IdentidadeDispositivo identidadeDispositivo, bool ligado, ServicosDisponiveis servicosDisponiveis) : Message<AvisosDispositivo>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public bool Ligado { get; } = ligado;
        public ServicosDisponiveis ServicosDisponiveis { get; } = servicosDisponiveis;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados
{
    /// <summary>A value carried as serialized text.</summary>
    public sealed record InformacaoSerializada(string Texto)
    {
        public static InformacaoSerializada Null { get; } = new(string.Empty);
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;

    public enum TipoEmpresa
    {
        Nenhum,
        Produtor,
        PrestadorDeServico,
        Usina
    }

    public sealed record NomeDosPlanejamentos(
        string Planejamento1, string Planejamento2, string Planejamento3, string Planejamento4,
        string Planejamento5, string Planejamento6, string Planejamento7, string Planejamento8);

    public sealed record Cliente(IdentidadeCliente Identidade, string Nome, string Email, TipoEmpresa TipoEmpresa, NomeDosPlanejamentos NomeDosPlanejamentos);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados
{
    using Solribex.Dominio.Mensagens.ModuloOperacao;

    public sealed record SessaoDoDispositivo(IdentidadeSessaoDoDispositivo Identidade, DateTime Inicio);
}
