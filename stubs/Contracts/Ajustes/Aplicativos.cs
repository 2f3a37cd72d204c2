// Stand-in for the maker's message contracts of a device's application records (the application's
// default configuration, e.g. the vehicle guide 1 = 2D / 2 = 3D, and each work module's GPS
// parameters: serial port, antenna type and baud rate), and for the registry's static repositories
// that read and write those records over the bus.
namespace Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados
{
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;

    /// <summary>One of an application's configurations; made without arguments, none.</summary>
    public sealed record IdentidadeConfiguracaoAplicativo(IdentidadeAplicativo IdentidadeAplicativo, ushort Valor)
    {
        public IdentidadeConfiguracaoAplicativo() : this(null, 0) { }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo.Dados
{
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;

    /// <summary>An application as installed on a device.</summary>
    public sealed record IdentidadeDispositivoAplicativo(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeAplicativo IdentidadeAplicativo);

    /// <summary>
    /// A device's record of one application: its default configuration and its parameters, kept as
    /// JSON text (null until the application's parameters are first written).
    /// </summary>
    public sealed record DispositivoAplicativo(IdentidadeDispositivoAplicativo Identidade, IdentidadeConfiguracaoAplicativo ConfiguracaoPadrao, string Parametros)
    {
        public IdentidadeConfiguracaoAplicativo ConfiguracaoPadrao { get; set; } = ConfiguracaoPadrao;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo.Dados;

    public enum AvisosDispositivoAplicativo
    {
        Nenhum = 0,
        OK = 0,
        DispositivoAplicativoNaoEncontrado,
        IdAplicativoDesconhecido
    }

    /// <summary>A device's application record; not found until it has been made (ObterOuInicializar).</summary>
    public sealed class ObterDispositivoAplicativo(IdentidadeDispositivo solicitante, IdentidadeDispositivoAplicativo identidade) : Message<Result<DispositivoAplicativo, AvisosDispositivoAplicativo>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeDispositivoAplicativo Identidade { get; } = identidade;
    }

    /// <summary>A device's application record, made with the defaults when it is missing.</summary>
    public sealed class ObterOuInicializarDispositivoAplicativo(IdentidadeDispositivo solicitante, IdentidadeDispositivoAplicativo identidade) : Message<Result<DispositivoAplicativo, AvisosDispositivoAplicativo>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeDispositivoAplicativo Identidade { get; } = identidade;
    }

    /// <summary>Replaces an existing application record with the one given.</summary>
    public sealed class AlterarDispositivoAplicativo(IdentidadeDispositivo solicitante, DispositivoAplicativo dispositivoAplicativo) : Message<AvisosDispositivoAplicativo>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public DispositivoAplicativo DispositivoAplicativo { get; } = dispositivoAplicativo;
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos
{
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;

    /// <summary>The identities of the work modules' applications (the host logs in as the vehicle application, 1).</summary>
    public static class FabricaIdentidadeAplicativo
    {
        public static IdentidadeAplicativo Veiculo { get; } = new(1);
        public static IdentidadeAplicativo Fertilizacao { get; } = new(2);
        public static IdentidadeAplicativo Pulverizacao { get; } = new(3);
        public static IdentidadeAplicativo Silvicultura { get; } = new(4);
        public static IdentidadeAplicativo Sprayer { get; } = new(5);
        public static IdentidadeAplicativo Spreader { get; } = new(6);
        public static IdentidadeAplicativo ColheitaFlorestal { get; } = new(7);
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo
{
    using System.Text.Json;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo.Dados;

    /// <summary>A device's application record with the module's parameters read from it.</summary>
    public sealed record DispositivoAplicativo<TParametros>(IdentidadeDispositivoAplicativo Identidade, IdentidadeConfiguracaoAplicativo ConfiguracaoPadrao, TParametros Parametros)
        where TParametros : new();

    /// <summary>What the modules' repositories share: the record is read and written over the bus, its parameters as JSON.</summary>
    internal static class RepositorioDispositivoAplicativo<TParametros> where TParametros : new()
    {
        public static async Task<Result<DispositivoAplicativo<TParametros>, AvisosDispositivoAplicativo>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeAplicativo identidadeAplicativo)
        {
            var consulta = await bus.Send(new ObterOuInicializarDispositivoAplicativo(solicitante,
                new IdentidadeDispositivoAplicativo(identidadeDispositivo, identidadeAplicativo)));
            if (!consulta.TryGetValue(out var registro, out var aviso))
                return Result<DispositivoAplicativo<TParametros>, AvisosDispositivoAplicativo>.Failure(aviso);
            var parametros = registro.Parametros is null ? new TParametros() : JsonSerializer.Deserialize<TParametros>(registro.Parametros);
            return Result<DispositivoAplicativo<TParametros>, AvisosDispositivoAplicativo>.Success(
                new DispositivoAplicativo<TParametros>(registro.Identidade, registro.ConfiguracaoPadrao, parametros));
        }

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoAplicativo<TParametros> dispositivoAplicativo)
            => bus.Send(new AlterarDispositivoAplicativo(solicitante, new DispositivoAplicativo(
                dispositivoAplicativo.Identidade, dispositivoAplicativo.ConfiguracaoPadrao, JsonSerializer.Serialize(dispositivoAplicativo.Parametros))));
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloFertilizacao.Aplicativos
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

    public sealed class ParametrosAplicativoFertilizacao
    {
        public string Porta { get; set; }
        public TipoSensorPosicao? TipoAntena { get; set; }
        public uint? Baudrate { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloPulverizacao.Aplicativos
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

    public sealed class ParametrosAplicativoPulverizacao
    {
        public string Porta { get; set; }
        public TipoSensorPosicao? TipoAntena { get; set; }
        public uint? Baudrate { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

    public sealed class ParametrosAplicativoSilvicultura
    {
        public string Porta { get; set; }
        public TipoSensorPosicao? TipoAntena { get; set; }
        public uint? Baudrate { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSprayer.Aplicativos
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

    public sealed class ParametrosAplicativoSprayer
    {
        public string Porta { get; set; }
        public TipoSensorPosicao? TipoAntena { get; set; }
        public uint? Baudrate { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSpreader.Aplicativos
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

    public sealed class ParametrosAplicativoSpreader
    {
        public string Porta { get; set; }
        public TipoSensorPosicao? TipoAntena { get; set; }
        public uint? Baudrate { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

    public sealed class ParametrosAplicativoVeiculo
    {
        public string Porta { get; set; }
        public TipoSensorPosicao? TipoAntena { get; set; }
        public uint? Baudrate { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

    public sealed class ParametrosAplicativoColheitaFlorestal
    {
        public string Porta { get; set; }
        public TipoSensorPosicao? TipoAntena { get; set; }
        public uint? Baudrate { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloFertilizacao.DispositivoAplicativos
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloFertilizacao.Aplicativos;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;

    public static class RepositorioDispositivoAplicativoFertilizacao
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoFertilizacao>, AvisosDispositivoAplicativo>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoFertilizacao>.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeAplicativo.Fertilizacao);

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoAplicativo<ParametrosAplicativoFertilizacao> dispositivoAplicativo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoFertilizacao>.Alterar(bus, solicitante, dispositivoAplicativo);
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloPulverizacao.DispositivoAplicativos
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloPulverizacao.Aplicativos;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;

    public static class RepositorioDispositivoAplicativoPulverizacao
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoPulverizacao>, AvisosDispositivoAplicativo>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoPulverizacao>.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeAplicativo.Pulverizacao);

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoAplicativo<ParametrosAplicativoPulverizacao> dispositivoAplicativo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoPulverizacao>.Alterar(bus, solicitante, dispositivoAplicativo);
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;

    public static class RepositorioDispositivoAplicativoSilvicultura
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoSilvicultura>.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeAplicativo.Silvicultura);

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivoAplicativo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoSilvicultura>.Alterar(bus, solicitante, dispositivoAplicativo);
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSprayer.DispositivosAplicativo
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSprayer.Aplicativos;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;

    public static class RepositorioDispositivoAplicativoSprayer
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoSprayer>, AvisosDispositivoAplicativo>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoSprayer>.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeAplicativo.Sprayer);

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoAplicativo<ParametrosAplicativoSprayer> dispositivoAplicativo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoSprayer>.Alterar(bus, solicitante, dispositivoAplicativo);
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSpreader.DispositivoAplicativos
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSpreader.Aplicativos;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;

    public static class RepositorioDispositivoAplicativoSpreader
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoSpreader>, AvisosDispositivoAplicativo>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoSpreader>.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeAplicativo.Spreader);

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoAplicativo<ParametrosAplicativoSpreader> dispositivoAplicativo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoSpreader>.Alterar(bus, solicitante, dispositivoAplicativo);
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;

    public static class RepositorioDispositivoAplicativoVeiculo
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoVeiculo>, AvisosDispositivoAplicativo>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoVeiculo>.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeAplicativo.Veiculo);

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoAplicativo<ParametrosAplicativoVeiculo> dispositivoAplicativo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoVeiculo>.Alterar(bus, solicitante, dispositivoAplicativo);
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;

    public static class RepositorioDispositivoAplicativoColheitaFlorestal
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>, AvisosDispositivoAplicativo>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeAplicativo.ColheitaFlorestal);

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo)
            => RepositorioDispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>.Alterar(bus, solicitante, dispositivoAplicativo);
    }
}
