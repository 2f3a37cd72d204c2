// Stand-in for the maker's message contracts of the controllers a device runs (one record per
// device, application type and controller type: its position-sensor component, the implement's
// offset and the sections with their widths), and for the registry's static repositories, one per
// application type, that read and write those records over the bus.
namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados
{
    /// <summary>An application type a controller belongs to (vehicle, spraying, ...).</summary>
    public sealed record IdentidadeTipoAplicacao(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados
{
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;

    /// <summary>A controller type: its application type and its number within that type.</summary>
    public sealed record IdentidadeTipoControlador(IdentidadeTipoAplicacao IdentidadeTipoAplicacao, int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
    using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;
    using Solribex.Mathematics.Model.Geographic;

    /// <summary>A controller type as run by a device.</summary>
    public sealed record IdentidadeDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);

    /// <summary>One section of the implement.</summary>
    public sealed record Secao(Metre Largura);

    /// <summary>
    /// A device's record of one controller: the component that is its position sensor, the
    /// implement's offset (X along, Y across, in metres) and its sections.
    /// </summary>
    public sealed record DispositivoControlando(
        IdentidadeDispositivoControlando Identidade, ComponenteTeorico ComponenteTeoricoSensorPosicao, PositionUtm2D Deslocamento, IReadOnlyList<Secao> Secoes)
    {
        public PositionUtm2D Deslocamento { get; set; } = Deslocamento;
        public IReadOnlyList<Secao> Secoes { get; set; } = Secoes;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;

    public enum AvisosDispositivoControlando
    {
        Ok = 0,
        NenhumaFalha = 0,
        RealizadoComSucesso = 0,
        DispositivoControlandoNaoEncontrado
    }

    /// <summary>A device's controller record; not found until it has been made (ObterOuInicializar).</summary>
    public sealed class ObterDispositivoControlando(IdentidadeDispositivo solicitante, IdentidadeDispositivoControlando identidade) : Message<Result<DispositivoControlando, AvisosDispositivoControlando>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeDispositivoControlando Identidade { get; } = identidade;
    }

    /// <summary>
    /// A device's controller record, made when it is missing with the defaults: no offset, one
    /// section of one metre and a new position-sensor component.
    /// </summary>
    public sealed class ObterOuInicializarDispositivoControlando(IdentidadeDispositivo solicitante, IdentidadeDispositivoControlando identidade) : Message<Result<DispositivoControlando, AvisosDispositivoControlando>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeDispositivoControlando Identidade { get; } = identidade;
    }

    /// <summary>Replaces an existing controller record's offset and sections with those given.</summary>
    public sealed class AlterarDispositivoControlando(IdentidadeDispositivo solicitante, DispositivoControlando dispositivoControlando) : Message<AvisosDispositivoControlando>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public DispositivoControlando DispositivoControlando { get; } = dispositivoControlando;
    }

    /// <summary>What the application types' repositories share.</summary>
    internal static class RepositorioDispositivoControlando
    {
        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> Obter(
            Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoAplicacao tipoAplicacao, int tipoControlador)
            => bus.Send(new ObterDispositivoControlando(solicitante, Identidade(identidadeDispositivo, tipoAplicacao, tipoControlador)));

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoAplicacao tipoAplicacao, int tipoControlador)
            => bus.Send(new ObterOuInicializarDispositivoControlando(solicitante, Identidade(identidadeDispositivo, tipoAplicacao, tipoControlador)));

        /// <summary>The record, made when it is missing, with its sections set to these widths.</summary>
        public static async Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoAplicacao tipoAplicacao, int tipoControlador, Metre[] secoes)
        {
            var consulta = await ObterOuInicializar(bus, solicitante, identidadeDispositivo, tipoAplicacao, tipoControlador);
            if (!consulta.TryGetValue(out var dispositivoControlando, out var aviso))
                return consulta;
            dispositivoControlando.Secoes = [.. secoes.Select(largura => new Secao(largura))];
            aviso = await bus.Send(new AlterarDispositivoControlando(solicitante, dispositivoControlando));
            return aviso == AvisosDispositivoControlando.Ok
                ? Result<DispositivoControlando, AvisosDispositivoControlando>.Success(dispositivoControlando)
                : Result<DispositivoControlando, AvisosDispositivoControlando>.Failure(aviso);
        }

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoControlando dispositivoControlando)
            => bus.Send(new AlterarDispositivoControlando(solicitante, dispositivoControlando));

        private static IdentidadeDispositivoControlando Identidade(IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoAplicacao tipoAplicacao, int tipoControlador)
            => new(identidadeDispositivo, new IdentidadeTipoControlador(tipoAplicacao, tipoControlador));
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao
{
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;

    /// <summary>The application types that have controllers.</summary>
    public static class FabricaIdentidadeTipoAplicacao
    {
        public static IdentidadeTipoAplicacao Veiculo { get; } = new(1);
        public static IdentidadeTipoAplicacao Pulverizacao { get; } = new(2);
        public static IdentidadeTipoAplicacao Fertil { get; } = new(3);
        public static IdentidadeTipoAplicacao Silvicultura { get; } = new(4);
        public static IdentidadeTipoAplicacao IrrigacaoDeMudas { get; } = new(5);
    }
}

// Each application type's controller types, by number (the settings menu uses 1 for the vehicle and
// 2 for spraying).
namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador
{
    public enum IdentidadeTipoControladorFertil { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador
{
    public enum IdentidadeTipoControladorVeiculo { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposControlador
{
    public enum IdentidadeTipoControladorPulverizacao { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador
{
    public enum IdentidadeTipoControladorSilvicultura { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloIrrigacaoDeMudas.TiposControlador
{
    public enum IdentidadeTipoControladorIrrigacaoDeMudas { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;

    public static class RepositorioDispositivoControlandoFertil
    {
        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> Obter(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorFertil tipoControlador)
            => RepositorioDispositivoControlando.Obter(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Fertil, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorFertil tipoControlador)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Fertil, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorFertil tipoControlador, Metre[] secoes)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Fertil, (int)tipoControlador, secoes);

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoControlando dispositivoControlando)
            => RepositorioDispositivoControlando.Alterar(bus, solicitante, dispositivoControlando);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;

    public static class RepositorioDispositivoControlandoVeiculo
    {
        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> Obter(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorVeiculo tipoControlador)
            => RepositorioDispositivoControlando.Obter(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Veiculo, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorVeiculo tipoControlador)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Veiculo, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorVeiculo tipoControlador, Metre[] secoes)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Veiculo, (int)tipoControlador, secoes);

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoControlando dispositivoControlando)
            => RepositorioDispositivoControlando.Alterar(bus, solicitante, dispositivoControlando);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposControlador;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;

    public static class RepositorioDispositivoControlandoPulverizacao
    {
        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> Obter(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorPulverizacao tipoControlador)
            => RepositorioDispositivoControlando.Obter(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Pulverizacao, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorPulverizacao tipoControlador)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Pulverizacao, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorPulverizacao tipoControlador, Metre[] secoes)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Pulverizacao, (int)tipoControlador, secoes);

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoControlando dispositivoControlando)
            => RepositorioDispositivoControlando.Alterar(bus, solicitante, dispositivoControlando);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;

    public static class RepositorioDispositivoControlandoSilvicultura
    {
        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> Obter(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorSilvicultura tipoControlador)
            => RepositorioDispositivoControlando.Obter(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Silvicultura, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorSilvicultura tipoControlador)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Silvicultura, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorSilvicultura tipoControlador, Metre[] secoes)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.Silvicultura, (int)tipoControlador, secoes);

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoControlando dispositivoControlando)
            => RepositorioDispositivoControlando.Alterar(bus, solicitante, dispositivoControlando);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloIrrigacaoDeMudas.DispositivosControlando
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloIrrigacaoDeMudas.TiposControlador;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;

    public static class RepositorioDispositivoControlandoIrrigacaoDeMudas
    {
        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> Obter(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorIrrigacaoDeMudas tipoControlador)
            => RepositorioDispositivoControlando.Obter(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorIrrigacaoDeMudas tipoControlador)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas, (int)tipoControlador);

        public static Task<Result<DispositivoControlando, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorIrrigacaoDeMudas tipoControlador, Metre[] secoes)
            => RepositorioDispositivoControlando.ObterOuInicializar(bus, solicitante, identidadeDispositivo, FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas, (int)tipoControlador, secoes);

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo solicitante, DispositivoControlando dispositivoControlando)
            => RepositorioDispositivoControlando.Alterar(bus, solicitante, dispositivoControlando);
    }
}
