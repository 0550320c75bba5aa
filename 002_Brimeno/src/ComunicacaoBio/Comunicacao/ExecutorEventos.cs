/*
 * Relays the results of biometric device operations to listeners through two channels: .NET events
 * carrying argument objects, and ref-parameter delegate events exposed to COM clients through the
 * ComSourceInterfaces attribute. Each Raise method takes plain values, checks the matching On
 * event first and uses the matching Dispara event only when the On event has no subscribers, so
 * one call reaches at most one channel. Except for RaiseErro, every Raise method wraps dispatch in
 * a try/catch; most discard the exception and four write it to the console. Dispose clears the
 * subscriptions of both channels, after which no handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Brimeno.ComunicacaoBio.Comunicacao.Interface;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    /// <summary>
    /// Driver de comunicação entre o InnerNET e COM
    /// </summary>
    [ComSourceInterfaces(typeof(IEventosBio))]
    public class ExecutorEventos : IDisposable
    {
        #region Delegates - Dispara os eventos para executar as funcoes acima (Inner)

        /// <summary>
        /// Every parameter is passed by ref and marked [In] for the COM signature. The Raise
        /// methods pass their own by-value parameters (or a new array), so a handler that reassigns
        /// one changes only the Raise method's local copy, and nothing flows back to the caller.
        /// </summary>
        public delegate void delegaErro([In]ref int numeroInner, [In]ref int codigo, [In]ref string titulo, [In]ref string descricao);
        public delegate void delegaModulo([In]ref int numeroInner, [In]ref string modulo, [In]ref byte retorno);
        public delegate void delegaVersao([In]ref int numeroInner, [In]ref string versao);
        public delegate void delegaQuantidadeDigitais([In]ref int numeroInner, [In]ref short quantidade);
        public delegate void delegaCadastrarTemplates([In]ref int numeroInner, [In]ref byte retorno);
        public delegate void delegaVerificarUsuario([In]ref int numeroInner, [In]ref byte retorno);
        public delegate void delegaAjustes([In]ref int numeroInner, [In]ref byte retorno);
        public delegate void delegaIdentificarUsuario([In]ref int numeroInner, [In]ref byte retorno, [In]ref string cartao);
        public delegate void delegaConfigurarSensorBio([In]ref int numeroInner, [In]ref byte resultado);
        public delegate void delegaTemplateSensor([In]ref int numeroInner, [In]ref byte resultado, [In]ref byte[] template);
        public delegate void delegaListaDeUsuarios([In]ref int numeroInner, [In]ref string[] lista, [In]ref bool ultimaLista);
        public delegate void delegaTemplateUsuario([In]ref int numeroInner, [In]ref byte resultado, [In]ref string usuario, [In]ref string[] template);
        public delegate void delegaExcluirUsuario([In]ref int numeroInner, [In]ref byte resultado, [In]ref string usuario);
        public delegate void delegaIncluirUsuario([In]ref int numeroInner, [In]ref byte resultado, [In]ref string usuario);
        public delegate void delegaMathTemplate([In]ref int numeroInner, [In]ref byte resultado);
        public delegate void delegaComandoFinalizado([In]ref int numeroInner, [In]ref byte resultado);
        public delegate void delegaRetornoListaUsuariosSemDigital([In]ref int numeroInner, [In]ref string[] usuarios);
        public delegate void delegaConectado([In]ref int numeroInner);
        public delegate void delegaDados([In]ref int numeroInner, [In]ref byte comando, [In]ref byte[] dados);
        public delegate void delegaOK([In]ref int numeroInner, [In]ref byte comando);


        #endregion Delegates - Dispara os eventos para executar as funcoes acima

        #region Eventos

        /// <summary>
        /// These are the COM-facing events. ComSourceInterfaces binds sink calls to events whose
        /// names match the methods of the source interface, so their names and delegate signatures
        /// must stay in step with IEventosBio. Each one is reached only when its On counterpart
        /// below has no subscribers.
        /// </summary>
        public event delegaErro DisparaErro;
        public event delegaModulo DisparaModulo;
        public event delegaVersao DisparaVersaoModulo;
        public event delegaQuantidadeDigitais DisparaQuantidadeUsuarios;
        public event delegaCadastrarTemplates DisparaCadastrarTemplateSensor;
        public event delegaVerificarUsuario DisparaVerificacao;
        public event delegaAjustes DisparaAjustes;
        public event delegaIdentificarUsuario DisparaIdentificacao;
        public event delegaConfigurarSensorBio DisparaConfiguracao;
        public event delegaTemplateSensor DisparaTemplateSensor;
        public event delegaListaDeUsuarios DisparaListarUsuarios;
        public event delegaTemplateUsuario DisparaTemplateUsuario;
        public event delegaExcluirUsuario DisparaExcluirUsuario;
        public event delegaIncluirUsuario DisparaIncluirUsuario;
        public event delegaMathTemplate DisparaMachTemplate;
        public event delegaComandoFinalizado DisparaFinalizadoComSucesso;
        public event delegaRetornoListaUsuariosSemDigital DisparaRetornoListaUsuariosSemDigital;
        public event delegaConectado DisparaConectado;
        public event delegaDados DisparaDados;
        public event delegaOK DisparaOK;

        /// <summary>
        /// These are the .NET-facing events. OnConfiguracao, OnRegistrarTemplate, OnVerificacao,
        /// OnAjustes, OnMatchTemplate and OnFinalizadoComSucesso all carry EventoResultado, so a
        /// handler knows which operation completed only from the event it subscribed to.
        /// OnEventoDireto has no Dispara counterpart.
        /// </summary>
        public event EventHandler<EventoErro> OnErro;
        public event EventHandler<EventoModulo> OnModulo;
        public event EventHandler<EventoVersao> OnVersao;
        public event EventHandler<EventoQuantidadeUsuarios> OnQuantidade;
        public event EventHandler<EventoResultado> OnConfiguracao;
        public event EventHandler<EventoResultado> OnRegistrarTemplate;
        public event EventHandler<EventoResultado> OnVerificacao;
        public event EventHandler<EventoResultado> OnAjustes;
        public event EventHandler<EventoIdentificacao> OnIdentificacao;
        public event EventHandler<EventoTemplateSensor> OnTemplateSensor;
        public event EventHandler<EventoListaUsuarios> OnListaUsuarios;
        public event EventHandler<EventoTemplateUsuario> OnTemplateUsuario;
        public event EventHandler<EventoExcluirUsuario> OnExcluirUsuario;
        public event EventHandler<EventoIncluirUsuario> OnIncluirUsuario;
        public event EventHandler<EventoResultado> OnMatchTemplate;
        public event EventHandler<EventoListaUsuariosSemDigital> OnRetornoListaUsuariosSemDigital;
        public event EventHandler<EventoDireto> OnEventoDireto;
        public event EventHandler<EventoConectado> OnConectado;
        public event EventHandler<EventoData> OnEventoData;
        public event EventHandler<EventoOK> OnEventoOK;
        public event EventHandler<EventoResultado> OnFinalizadoComSucesso;
        #endregion

        #region Dispara no .Net

        /// <summary>
        /// Unlike the other Raise methods, this one has no try/catch, so an exception thrown by an
        /// OnErro or DisparaErro handler propagates to the caller. With no subscriber on either
        /// event, the else-if guard makes the call do nothing.
        /// </summary>
        public void RaiseErro(int numeroInner, int codigo, string titulo, string descricao)
        {
            if (OnErro != null)
            {
                OnErro(this, new EventoErro(numeroInner, codigo, titulo, descricao));
            }
            else if (DisparaErro != null)
            {
                // The ref arguments are this method's parameter variables, so edits a COM handler
                // makes to them are not seen by the caller.
                DisparaErro(ref numeroInner, ref codigo, ref titulo, ref descricao);
            }
        }

        /// <summary>
        /// The fallback branch does not null-check DisparaModulo. When neither event has
        /// subscribers, invoking the null delegate throws a NullReferenceException, and the empty
        /// catch absorbs it, so the call ends with no effect. The same pattern holds for every
        /// Raise method with an unguarded else branch.
        /// </summary>
        public void RaiseModulo(int numeroInner, string modulo, byte retorno)
        {
            try
            {
                if (OnModulo != null)
                {
                    OnModulo(this, new EventoModulo(numeroInner, modulo, retorno));
                }
                else
                {
                    // This branch is reached only when OnModulo is null. Any exception from a COM
                    // handler here is also swallowed by the catch below.
                    DisparaModulo(ref numeroInner, ref modulo, ref retorno);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Forwards a version string for the device numbered numeroInner. The ref versao handed to
        /// COM is this method's local copy.
        /// </summary>
        public void RaiseVersaoModulo(int numeroInner, string versao)
        {
            try
            {
                if (OnVersao != null)
                {
                    OnVersao(this, new EventoVersao(numeroInner, versao));
                }
                else
                {
                    DisparaVersaoModulo(ref numeroInner, ref versao);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The count is a short, so the value arrives already limited to the Int16 range. It is
        /// forwarded unchanged on either channel.
        /// </summary>
        public void RaiseQuantidadeUsuarios(int numeroInner, short quantidade)
        {
            try
            {
                if (OnQuantidade != null)
                {
                    OnQuantidade(this, new EventoQuantidadeUsuarios(numeroInner, quantidade));
                }
                else
                {
                    DisparaQuantidadeUsuarios(ref numeroInner, ref quantidade);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The .NET event is OnRegistrarTemplate, while the COM fallback is
        /// DisparaCadastrarTemplateSensor. Both the retorno byte and the numeroInner value pass
        /// through unchanged.
        /// </summary>
        public void RaiseRegistrarTemplate(int numeroInner, byte retorno)
        {
            try
            {
                if (OnRegistrarTemplate != null)
                {
                    OnRegistrarTemplate(this, new EventoResultado(numeroInner, retorno));
                }
                else if (DisparaCadastrarTemplateSensor != null)
                {
                    DisparaCadastrarTemplateSensor(ref numeroInner, ref retorno);
                }
            }
            catch (Exception e)
            {
                // Exceptions from handlers are written to the console and then dropped, so the
                // caller never learns that a handler failed. RaiseVerificacao, RaiseAjustes and
                // RaiseIdentificacao follow the same pattern.
                Console.WriteLine(e.Message + e.StackTrace);
            }
        }
        /// <summary>
        /// Guarded on both branches, so with no subscribers at all the call does nothing and no
        /// exception is raised internally.
        /// </summary>
        public void RaiseVerificacao(int numeroInner, byte retorno)
        {
            try
            {
                if (OnVerificacao != null)
                {
                    OnVerificacao(this, new EventoResultado(numeroInner, retorno));
                }
                else if (DisparaVerificacao != null)
                {
                    DisparaVerificacao(ref numeroInner, ref retorno);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }
        }
        public void RaiseAjustes(int numeroInner, byte retorno)
        {
            try
            {
                if (OnAjustes != null)
                {
                    OnAjustes(this, new EventoResultado(numeroInner, retorno));
                }
                else if (DisparaAjustes != null)
                {
                    DisparaAjustes(ref numeroInner, ref retorno);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }
        }
        /// <summary>
        /// Adds the cartao string to the result byte. A null cartao is passed through as is on
        /// either channel.
        /// </summary>
        public void RaiseIdentificacao(int numeroInner, byte retorno, string cartao)
        {
            try
            {
                if (OnIdentificacao != null)
                {
                    OnIdentificacao(this, new EventoIdentificacao(numeroInner, retorno, cartao));
                }
                else if (DisparaIdentificacao != null)
                {
                    DisparaIdentificacao(ref numeroInner, ref retorno, ref cartao);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }
        }
        /// <summary>
        /// Feeds OnConfiguracao or DisparaConfiguracao. The fallback is unguarded, so with no
        /// subscribers the exception is caught silently.
        /// </summary>
        public void RaiseConfiguracao(int numeroInner, byte resultado)
        {
            try
            {
                if (OnConfiguracao != null)
                {
                    OnConfiguracao(this, new EventoResultado(numeroInner, resultado));
                }
                else
                {
                    DisparaConfiguracao(ref numeroInner, ref resultado);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The .NET path hands the template array reference to EventoTemplateSensor. The COM path
        /// passes the same reference by ref, so a handler that reassigns it affects only this
        /// method's parameter, not the caller's variable.
        /// </summary>
        public void RaiseTemplateSensor(int numeroInner, byte resultado, byte[] template)
        {
            try
            {
                if (OnTemplateSensor != null)
                {
                    OnTemplateSensor(this, new EventoTemplateSensor(numeroInner, resultado, template));
                }
                else
                {
                    DisparaTemplateSensor(ref numeroInner, ref resultado, ref template);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The .NET path receives the List itself, while the COM path receives an array because the
        /// COM delegate expects string[]. The ultimaLista flag is passed through unchanged on
        /// either path.
        /// </summary>
        public void RaiseListarUsuarios(int numeroInner, List<string> lista, bool ultimaLista)
        {
            try
            {
                if (OnListaUsuarios != null)
                {
                    OnListaUsuarios(this, new EventoListaUsuarios(numeroInner, lista, ultimaLista));
                }
                else
                {
                    // List.ToArray copies the elements, so a list of three names becomes a new
                    // string[3], and later changes to the list do not reach COM handlers. A null
                    // lista throws here, and the catch absorbs the exception.
                    string[] vetorUsuarios = lista.ToArray();
                    DisparaListarUsuarios(ref numeroInner, ref vetorUsuarios, ref ultimaLista);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The template arrives as string[] on both channels, which differs from
        /// RaiseTemplateSensor's byte[]. On the COM path the usuario and template references are
        /// the local parameters.
        /// </summary>
        public void RaiseTemplateUsuario(int numeroInner, byte resultado, string usuario, string[] template)
        {
            try
            {
                if (OnTemplateUsuario != null)
                {
                    OnTemplateUsuario(this, new EventoTemplateUsuario(numeroInner, resultado, usuario, template));
                }
                else
                {
                    DisparaTemplateUsuario(ref numeroInner, ref resultado, ref usuario, ref template);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Reports the outcome of a user deletion together with the user identifier. The fallback
        /// to DisparaExcluirUsuario is unguarded.
        /// </summary>
        public void RaiseExcluirUsuario(int numeroInner, byte resultado, string usuario)
        {
            try
            {
                if (OnExcluirUsuario != null)
                {
                    OnExcluirUsuario(this, new EventoExcluirUsuario(numeroInner, resultado, usuario));
                }
                else
                {
                    DisparaExcluirUsuario(ref numeroInner, ref resultado, ref usuario);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Reports the outcome of a user insertion together with the user identifier. The fallback
        /// to DisparaIncluirUsuario is unguarded.
        /// </summary>
        public void RaiseIncluirUsuario(int numeroInner, byte resultado, string usuario)
        {
            try
            {
                if (OnIncluirUsuario != null)
                {
                    OnIncluirUsuario(this, new EventoIncluirUsuario(numeroInner, resultado, usuario));
                }
                else
                {
                    DisparaIncluirUsuario(ref numeroInner, ref resultado, ref usuario);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The .NET side raises OnMatchTemplate, and the COM side raises DisparaMachTemplate. Both
        /// carry only the device number and the result byte.
        /// </summary>
        public void RaiseMachTemplate(int numeroInner, byte resultado)
        {
            try
            {
                if (OnMatchTemplate != null)
                {
                    OnMatchTemplate(this, new EventoResultado(numeroInner, resultado));
                }
                else
                {
                    DisparaMachTemplate(ref numeroInner, ref resultado);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Dispatches through OnFinalizadoComSucesso, or through DisparaFinalizadoComSucesso when
        /// no .NET handler is attached. The resultado byte is forwarded as received.
        /// </summary>
        public void RaiseFinalizadoComSucesso(int numeroInner, byte resultado)
        {
            try
            {
                if (OnFinalizadoComSucesso != null)
                {
                    OnFinalizadoComSucesso(this, new EventoResultado(numeroInner, resultado));
                }
                else
                {
                    DisparaFinalizadoComSucesso(ref numeroInner, ref resultado);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Carries only the command byte being acknowledged. The .NET event is OnEventoOK, and the
        /// COM event is DisparaOK.
        /// </summary>
        public void RaiseOK(int numeroInner, byte comando)
        {
            try
            {
                if (OnEventoOK != null)
                {
                    OnEventoOK(this, new EventoOK(numeroInner, comando));
                }
                else
                {
                    DisparaOK(ref numeroInner, ref comando);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Forwards a raw data payload tagged with its command byte. The dados array reference
        /// reaches handlers on both paths, and a null array is passed through without a check.
        /// </summary>
        public void RaiseDados(int numeroInner, byte comando, byte[] dados)
        {
            try
            {
                if (OnEventoData != null)
                {
                    OnEventoData(this, new EventoData(numeroInner, comando, dados));
                }
                else
                {
                    DisparaDados(ref numeroInner, ref comando, ref dados);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Works like RaiseListarUsuarios but carries no last-batch flag. A null usuarios throws on
        /// ToArray in the COM branch, and the exception is swallowed.
        /// </summary>
        public void RaiseRetornoListaUsuariosSemDigital(int numeroInner, List<string> usuarios)
        {
            try
            {
                if (OnRetornoListaUsuariosSemDigital != null)
                {
                    OnRetornoListaUsuariosSemDigital(this, new EventoListaUsuariosSemDigital(numeroInner, usuarios));
                }
                else
                {
                    string[] vetorUsuarios = usuarios.ToArray();
                    DisparaRetornoListaUsuariosSemDigital(ref numeroInner, ref vetorUsuarios);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Dispara o evento de retorno direto
        /// </summary>
        public void RaiseComandoDireto(int numeroInner, byte comando, string retorno)
        {
            // This is the only Raise method with no COM fallback. With no OnEventoDireto
            // subscriber, the call has no effect.
            try
            {
                if (OnEventoDireto != null)
                {
                    OnEventoDireto(this, new EventoDireto(numeroInner, comando, retorno));
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Carries only the device number. With no subscriber on either event, the unguarded
        /// fallback throws inside the try block, and the exception is absorbed.
        /// </summary>
        public void RaiseConectado(int numeroInner)
        {
            try
            {
                if (OnConectado != null)
                {
                    OnConectado(this, new EventoConectado(numeroInner));
                }
                else
                {
                    DisparaConectado(ref numeroInner);
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        /// <summary>
        /// Clears every event subscription, so later Raise calls reach no handler: guarded methods
        /// return, and unguarded ones throw internally and swallow the exception. Calling it more
        /// than once only repeats the same assignments.
        /// </summary>
        public void Dispose()
        {
            FinalizarEventos();
        }
        /// <summary>
        /// Field-like events can be assigned null only inside the declaring class, which is why the
        /// clearing happens here. Protected access lets derived classes reuse it.
        /// </summary>
        protected void FinalizarEventos()
        {
            this.OnAjustes = null;
            this.OnConectado = null;
            this.OnConfiguracao = null;
            this.OnErro = null;
            this.OnEventoDireto = null;
            this.OnEventoData = null;
            this.OnEventoOK = null;
            this.OnExcluirUsuario = null;
            this.OnFinalizadoComSucesso = null;
            this.OnIdentificacao = null;
            this.OnIncluirUsuario = null;
            this.OnListaUsuarios = null;
            this.OnMatchTemplate = null;
            this.OnModulo = null;
            this.OnQuantidade = null;
            this.OnRegistrarTemplate = null;
            this.OnRetornoListaUsuariosSemDigital = null;
            this.OnTemplateSensor = null;
            this.OnTemplateUsuario = null;
            this.OnVerificacao = null;
            this.OnVersao = null;            
            // Clearing the Dispara events too drops this object's references to the COM sink
            // delegates. An event added to the class that is not listed here would keep its
            // subscribers after Dispose.
            this.DisparaAjustes = null;
            this.DisparaCadastrarTemplateSensor = null;
            this.DisparaConectado = null;
            this.DisparaConfiguracao = null;
            this.DisparaDados = null;
            this.DisparaErro = null;
            this.DisparaExcluirUsuario = null;
            this.DisparaFinalizadoComSucesso = null;
            this.DisparaIdentificacao = null;
            this.DisparaIncluirUsuario = null;
            this.DisparaListarUsuarios = null;
            this.DisparaMachTemplate = null;
            this.DisparaModulo = null;
            this.DisparaOK = null;
            this.DisparaQuantidadeUsuarios = null;
            this.DisparaRetornoListaUsuariosSemDigital = null;
            this.DisparaTemplateSensor = null;
            this.DisparaTemplateUsuario = null;
            this.DisparaVerificacao = null;
            this.DisparaVersaoModulo = null;
        }
    }
}
