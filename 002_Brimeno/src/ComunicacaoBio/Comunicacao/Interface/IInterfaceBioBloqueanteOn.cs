/*
 * Blocking biometric operations: each call names the InnerInterface object and the terminal
 * number, and returns a bool instead of raising an event. Results that need more than the bool
 * come back through ref parameters, as in ModeloPlacaFim, VersaoPlacaFim and
 * NumeroUsuarioCadastrados. The settings call comes in three forms, one per reader family, each
 * taking only the settings that family accepts.
 */
using System.Runtime.InteropServices;
using Brimeno.ComunicacaoBio.Enumeradores;
using Brimeno.Inner.Interface;

namespace Brimeno.ComunicacaoBio.Comunicacao.Interface
{
	/// <summary>
	/// Contém as propriedades de bloqueio relacionado as bio da interface
	/// </summary>
	public interface IInterfaceBioBloqueanteOn
	{
		bool ModeloPlacaFim( InnerInterface ObjetoInner, int numeroInner, [In] ref string modelo);
		bool VersaoPlacaFim( InnerInterface ObjetoInner, int numeroInner, [In] ref string versao);
		/// <summary>
		/// The only member here that takes ObjetoInner by ref; the count comes back through
		/// quantidade.
		/// </summary>
		bool NumeroUsuarioCadastrados(ref InnerInterface ObjetoInner, int numeroInner, [In] ref int quantidade);
		
		/// <summary>
		/// Takes the list as a plain array with no ref, so any filled list stays with the
		/// implementation.
		/// </summary>
		bool ListaUsuariosCadastradosBCD( InnerInterface ObjetoInner, int numeroInner, string[] lista);
		bool InserirTemplate( InnerInterface ObjetoInner, int numeroInner, string usuario, string template1, string template2);
		bool ReceberTemplate( InnerInterface ObjetoInner, int numeroInner, string usuario);
		bool ExcluirTemplate( InnerInterface ObjetoInner, int numeroInner, string usuario);
		bool IdentificarUsuarioBiometrico( InnerInterface ObjetoInner, int numeroInner);
		/// <summary>
		/// qtdTemplate and dedo pick how many templates to capture and which finger, for the given
		/// user.
		/// </summary>
		bool RegistrarUsuarioLeitor( InnerInterface ObjetoInner, int numeroInner, int qtdTemplate, byte dedo, string usuario);
		bool VerificarUsuarioBiometrico( InnerInterface ObjetoInner, int numeroInner, string usuario);
		bool VerificarUsuarioTemplate( InnerInterface ObjetoInner, int numeroInner, string templ);
		bool ReceberTemplateSensorBio( InnerInterface ObjetoInner, int numeroInner);
		bool ConfigurarIdentificacaoVerificacao( InnerInterface ObjetoInner, int numeroInner, byte identificacao, byte verificacao);
		/// <summary>
		/// When such a list is read back, each user takes QuantidadeDigitos / 2 bytes, two BCD
		/// digits per byte; 8 digits give 4 bytes, while 9 also gives 4 bytes and only 8 digits.
		/// </summary>
		bool EnviarListaUsuariosSemDigital(InnerInterface ObjetoInner, int numeroInner, string[] usuariosSemDigital, int quantidadeDigitos, TipoUsuariosSemDigital Tipo);
		bool SolicitaListaUsuariosSemDigital(InnerInterface ObjetoInner, int numeroInner, int quantidadeDigitos, TipoUsuariosSemDigital Tipo);		
		/// <summary>
		/// Nitgen form with seven settings; the Cama and Sagem forms below take three and four.
		/// </summary>
		bool EnviarAjustesBiometricosNitgen( InnerInterface ObjetoInner, int numeroInner, byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte capturaAdaptativa, byte timeoutIdentificacao, byte NivelDedoVivo, byte modelo);
		bool EnviarAjustesBiometricosCama( InnerInterface ObjetoInner, int numeroInner, byte segIdentificacao, byte timeoutIdentificacao, byte DedoDuplicado );
		bool EnviarAjustesBiometricosSagem( InnerInterface ObjetoInner, int numeroInner, byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte AcquisitionStrategy);
		bool ReceberTemplateOnline( InnerInterface ObjetoInner, int numeroInner);
	}
}
