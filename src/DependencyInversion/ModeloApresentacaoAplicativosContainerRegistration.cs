/*
 * Lists the container registrations for these application screens and passes them to the immutable
 * container builder. The screen models are registered as transient, while InformacaoHeader is
 * registered as the one singleton, so every screen that takes it in its constructor gets the same
 * header instance.
 */
using System.Collections.Generic;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarTrabalho;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarTalhao;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarFazenda;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.DependencyInversion;

public sealed class ModeloApresentacaoAplicativosContainerRegistration : ImmutableContainerBuilder
{
    public ModeloApresentacaoAplicativosContainerRegistration() : base(GetRegistry())
    {
    }
    /// <summary>
    /// An iterator; the registrations are produced only when the base builder enumerates the
    /// sequence.
    /// </summary>
    private static IEnumerable<ContainerRegistration> GetRegistry()
    {
        #region Views
        // Transient screen models are built anew for each resolve, so state such as the selection
        // flags does not carry over from an earlier visit.
        yield return CreateTransient<ModeloApresentacaoConfig>();
        yield return CreateTransient<ModeloApresentacaoConfiguracaoPlacaEletronica>();
        yield return CreateTransient<ModeloApresentacaoProtocoloLocal>();
        yield return CreateTransient<ModeloApresentacaoConfiguracoesGps>();
        yield return CreateTransient<ModeloApresentacaoSelecaoTelaConfiguracao>();
        yield return CreateTransient<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps>();
        yield return CreateTransient<ModeloApresentacaoConfiguracaoDeslocamentoImplementoX>();
        yield return CreateTransient<ModeloApresentacaoConfiguracaoDeslocamentoImplementoY>();
        yield return CreateTransient<ModeloApresentacaoConfiguracaoSecao>();
        yield return CreateTransient<ModeloApresentacaoSecaoCentral>();


        yield return CreateTransient<ModeloApresentacaoGerenciamentoTrabalho>();
        yield return CreateTransient<ModeloApresentacaoCriacaoTrabalho>();


        yield return CreateTransient<ModeloApresentacaoCadastroTalhao>(); 
        yield return CreateTransient<ModeloApresentacaoGerenciamentoTalhao>();


        yield return CreateTransient<ModeloApresentacaoCadastroFazenda>(); 
        yield return CreateTransient<ModeloApresentacaoGerenciamentoFazenda>();
   
        
        yield return CreateTransient<ModeloApresentacaoInitialLoginAplicativo>();

        yield return CreateTransient<ModeloApresentacaoConfiguracaoAplicativoVeiculo>();
        yield return CreateTransient<ModeloApresentacaoTelaSelecaoConfiguracao>();

        // Shared by all screens, so they all see one CurrentDeviceTime; StartHorario returns early
        // while its timer runs, so repeated starts from several screens keep a single timer.
        yield return CreateSingleton<InformacaoHeader>();
        #endregion
    }
}
