/*
 * COM-visible entry point that exposes the biometric requests and the connection life cycle to
 * outside callers. The request methods forward their arguments to one FormadorMensagens, mostly
 * tagged with a RequisicaoBiometrica value, so building frames and running states happens there.
 * Connection methods work on the Maquina singleton instead: they start its communication object,
 * open or close its port and tear down its events. Results come back as events raised on the
 * instance that the state classes reach through getInstance.
 */
using System;
using System.Runtime.InteropServices;
using Brimeno.ComunicacaoBio.Biometria;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;
using Brimeno.ComunicacaoBio.Comunicacao.Interface;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Enumeradores;
using Brimeno.Inner.Interface;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    /// <summary>
    /// With ClassInterfaceType.None, no class interface is generated for COM, so COM clients reach
    /// the members through the implemented interfaces, such as IRequisicoes.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class InterfaceBio : ExecutorEventos, IRequisicoes, IDisposable
    {
        /// <summary>
        /// The single message builder, created in the constructor and used by every forwarding
        /// method; settings written to it, such as test mode, firmware and biometria type, persist
        /// between calls.
        /// </summary>
        FormadorMensagens formar;

        private static InterfaceBio instance;
        /// <summary>
        /// Returns the last instance created: the constructor overwrites the static field, so an
        /// instance made by a COM client becomes the one the state classes raise events on.
        /// </summary>
        public static InterfaceBio getInstance()
        {
            instance = instance ?? new InterfaceBio();
            return instance;
        }
        public InterfaceBio() { 
            formar = new FormadorMensagens();
            instance = this;
        }
        public void DefinirTesteDireto(bool testeCama)
        {
            // TesteDireto is always set to true here; only Cama follows the argument.
            formar.TesteDireto = true;
            formar.Cama = testeCama;
        }
        public void ModeloPlacaFim(int numeroInner)
        {
            formar.ProcessoRequisicao(numeroInner, RequisicaoBiometrica.ModeloPlacaFim);
        }

        public void VersaoPlacaFim(int numeroInner)
        {
            formar.ProcessoRequisicao(numeroInner, RequisicaoBiometrica.VersaoPlacaFim);
        }

        public void ListarUsuariosCadastrados(int numeroInner, RequisicaoBiometrica requisicaoModelo)
        {
            formar.ProcessoRequisicao(numeroInner, requisicaoModelo);
        }

        public void InserirTemplate(int numeroInner, string usuario, string template1, string template2)
        {
            formar.IncluirUsuario(numeroInner, RequisicaoBiometrica.InserirUsuario, usuario, template1, template2);
        }

        public void ReceberTemplate(int numeroInner, string usuario)
        {
            formar.ProcessoRequisicao(numeroInner, RequisicaoBiometrica.TemplateUsuarioCadastrado, usuario);
        }

        public void ExcluirTemplate(int numeroInner, string usuario)
        {
            formar.ProcessoRequisicao(numeroInner,RequisicaoBiometrica.ExcluirUsuario, usuario);
        }

        public void RegistrarUsuarioLeitor(int numeroInner, int QuantidadeTemplates, byte dedo, string usuario)
        {
            formar.RegistrarUsuarioLeitor(numeroInner, RequisicaoBiometrica.RegistrarUsuarioSensor, QuantidadeTemplates, dedo, usuario);
        }

        public void VerificarUsuarioBiometrico(int numeroInner, string usuario)
        {
            formar.ProcessoRequisicao(numeroInner, RequisicaoBiometrica.UsuarioExiste, usuario);
        }

        public void IdentificarUsuarioBiometrico(int numeroInner)
        {
            formar.ProcessoRequisicao(numeroInner, RequisicaoBiometrica.IdentificarUsuario);
        }

        public void VerificarUsuarioTemplate(int numeroInner, string template)
        {
            formar.VerificarUsuarioTemplate(numeroInner, template);
        }

        public void ReceberTemplateSensorBio(int numeroInner)
        {
            formar.ProcessoRequisicao(numeroInner, RequisicaoBiometrica.ReceberTemplateBiometrico);
        }

        public void ConfigurarIdentificacaoVerificacao(int numeroInner, byte identificacao, byte verificacao)
        {
            formar.ConfigurarIdentificacaoVerificacao(numeroInner, RequisicaoBiometrica.ConfigurarIdentificacaoBio,identificacao, verificacao);
        }

        public void NumeroUsuarioCadastrados(int numeroInner)
        {
            formar.ProcessoRequisicao(numeroInner, RequisicaoBiometrica.NumeroUsuariosCadastrados);
        }

        public void EnviarListaUsuariosSemDigital(int numeroInner, ref string[] usuariosSemDigital, int quantidadeDigitos, TipoUsuariosSemDigital Tipo)
        {
            formar.EnviarUsuariosSemdigital(numeroInner, usuariosSemDigital, quantidadeDigitos, Tipo);
        }

        public void SolicitarListaUsuariosSemDigital(int numeroInner, int quantidadeDigitos, TipoUsuariosSemDigital Tipo)
        {
            formar.SolicitarUsuariosSemDigital(numeroInner, quantidadeDigitos, Tipo);
        }

        public void EnviarAjustesBiometricosNitgen(int numeroInner, byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte capturaAdaptativa, byte timeoutIdentificacao, byte NivelDedoVivo, Byte modelo)
        {
            formar.EnviarAjustesBioNitgen(numeroInner, segIdentificacao, segVerificacao, recusarDigitalLatente, capturaAdaptativa, timeoutIdentificacao, NivelDedoVivo, modelo);
        }

        public void EnviarAjustesBiometricosCama(int numeroInner, byte segIdentificacao, byte timeoutIdentificacao, byte DedoDuplicado)
        {
            formar.EnviarAjustesBioCama(numeroInner, segIdentificacao, timeoutIdentificacao, DedoDuplicado);
        }

        public void EnviarAjustesBiometricosSagem(int numeroInner, byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte AcquisitionStrategy)
        {
            formar.EnviarAjustesBioSagem(numeroInner, segIdentificacao, segVerificacao, recusarDigitalLatente, AcquisitionStrategy);
        }

        /// <summary>
        /// Starts the communication in Maquina before AbrirPortaComunicacao is called on its
        /// comunicacao object, and returns what that call returns.
        /// </summary>
        public bool Conectar(int porta)
        {
            Maquina.getInstance().IniciarComunicacaoInner(false);
            return Maquina.getInstance().comunicacao.AbrirPortaComunicacao(porta);
        }

        /// <summary>
        /// Starts the connection test on FormadorMensagens and always returns true, whatever the
        /// test finds.
        /// </summary>
        public bool TestarInner(int primeiroInner)
        {
            formar.IniciarTesteConexao(primeiroInner);
            return true;
        }
        /// <summary>
        /// Like Conectar, but the keep-alive for QtdInners starts only when the port opened;
        /// otherwise nothing more runs and false is returned.
        /// </summary>
        public bool ConectarCManter(int porta, ref int[] QtdInners)
        {
            Maquina.getInstance().IniciarComunicacaoInner(false);
            if (Maquina.getInstance().comunicacao.AbrirPortaComunicacao(porta))
            {
                formar.ManterComunicacao(QtdInners);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Clears Executando, closes the port while comunicacao still exists, then destroys its
        /// events and drops it. Each step swallows its own exception, so the later steps still run.
        /// </summary>
        public void Desconectar()
        {
            PararMaquina();
            FecharPorta();
            FinalizarComunicacao();
        }

        private void FinalizarComunicacao()
        {
            try
            {
                Maquina.getInstance().comunicacao.DestruirEventos();
                Maquina.getInstance().comunicacao = null;
            }
            catch (Exception){}
        }

        private void PararMaquina()
        {
            try
            {
                Maquina.getInstance().Executando = false;
            }
            catch (Exception){}
        }

        private void FecharPorta()
        {
            try
            {
                Maquina.getInstance().comunicacao.FecharPortaComunicacao();
            }
            catch (Exception){}
        }

        /// <summary>
        /// Biometrico is 0 for firmware below 4 and 1 from 4 up: firmware 3 gives 0, and firmware 4
        /// gives 1.
        /// </summary>
        public void ValidarObjBiometrico(int VersaoFirmware, int TipoBiometria, bool Light)
        {
            formar.VersaoFirmware = VersaoFirmware;
            formar.Biometrico = VersaoFirmware < 4 ? 0 : 1;
            formar.TipoBiometria = TipoBiometria;
            formar.Light = Light;
        }

        public void RespostaRequisicao(int numeroInner)
        {
            formar.SolicitarRespostaDireto(numeroInner);
        }

        /// <summary>
        /// The direct receive methods pass null as the first argument to FormadorMensagens,
        /// together with the device number.
        /// </summary>
        public void SolicitarLista(int numeroInner)
        {
            formar.SolicitarLista(null, numeroInner);
        }

        public void ReceberUsuarioDireto(int numeroInner)
        {
            formar.SolicitarUsuarioBio(null, numeroInner);
        }

        public void ReceberTemplateDireto(int numeroInner)
        {
            formar.SolicitarTemplate(null, numeroInner);
        }

        public void EnviarAjustesBiometricos(int numeroInner, byte[] ajustes)
        {
            formar.EnviarAjustesBio(numeroInner, ajustes);
        }

        /// <summary>
        /// Hands the caller's InnerInterface to Maquina; any exception is swallowed, so a failed
        /// start gives the caller no sign.
        /// </summary>
        public void AtivarInterfaceBio(ref Brimeno.Inner.Interface.InnerInterface innerInterface)
        {
            try
            {
                Maquina.getInstance().IniciarComunicacaoInner(ref innerInterface);
            }
            catch (Exception){}

        }
        /// <summary>
        /// Byte-array form of InserirTemplate; both forms go to IncluirUsuario with
        /// RequisicaoBiometrica.InserirUsuario.
        /// </summary>
        public void InserirTemplate(int numeroInner, string usuario, ref byte[] template1, ref byte[] template2)
        {
            formar.IncluirUsuario(numeroInner, RequisicaoBiometrica.InserirUsuario, usuario, ref template1, ref template2);
        }

        /// <summary>
        /// Explicit implementation, so it runs only through an IDisposable reference, such as a
        /// using block; it ends the events held by ExecutorEventos.
        /// </summary>
        void IDisposable.Dispose()
        {
            FinalizarEventos();
        }

        /// <summary>
        /// The two EnviarComando overloads send a command byte either alone or with a data array.
        /// </summary>
        public void EnviarComando(int numeroInner, byte Comando)
        {
            formar.EnviarDados(numeroInner, Comando);
        }

        /// <summary>
        /// Asks the device for tamanhoComando bytes under the given command.
        /// </summary>
        public void SolicitarDados(int numeroInner, byte comando, int tamanhoComando)
        {
            formar.SolicitarDados(numeroInner,comando,tamanhoComando);
        }

        public void EnviarComando(int numeroInner, byte Comando, ref byte[] dados)
        {
            formar.EnviarDados(numeroInner, Comando, dados);
        }

        public void ValidarConexao(int numeroInner)
        {
            formar.ValidarConexao(numeroInner);
        }
    }
}
