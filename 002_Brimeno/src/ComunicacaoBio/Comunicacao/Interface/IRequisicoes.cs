/*
 * Request side of the biometric library as seen by COM clients: terminal numbers select the
 * device, and each request method returns void, so results must come back by other means.
 * Connection members (Conectar, ConectarCManter, TestarInner, AtivarInterfaceBio, Desconectar) are
 * the only ones returning bool or taking refs for setup. ValidarObjBiometrico takes firmware
 * version, biometric type and a light flag, the same inputs that TypeComunicacaoBio's descriptions
 * use to tell protocol variants apart.
 */
using System.Runtime.InteropServices;
using Brimeno.ComunicacaoBio.Enumeradores;
using Brimeno.Inner.Interface;

namespace Brimeno.ComunicacaoBio.Comunicacao.Interface
{
	/// <summary>
	/// The fixed Guid is the identity COM clients compile against; changing it, or reordering
	/// members of this default dual interface, breaks existing clients.
	/// </summary>
	[ComVisible(true)]
	[Guid("80D70C8C-475B-4591-94B7-0A012C86739D")]
	public interface IRequisicoes
	{	
		void ModeloPlacaFim( int numeroInner);
		void VersaoPlacaFim( int numeroInner);
		
		void NumeroUsuarioCadastrados( int numeroInner);

		/// <summary>
		/// The RequisicaoBiometrica value chooses the list form, such as ASC (10) or BCD (11).
		/// </summary>
		void ListarUsuariosCadastrados( int numeroInner, RequisicaoBiometrica requisicaoModelo );
		void InserirTemplate( int numeroInner, string usuario, string template1, string template2);
		/// <summary>
		/// COM has no overloading, so clients see this overload under a decorated name while the
		/// string form keeps the plain one.
		/// </summary>
		void InserirTemplate( int numeroInner, string usuario, ref byte[] template1, ref byte[] template2);
		void ReceberTemplate( int numeroInner, string usuario);
		void ExcluirTemplate( int numeroInner, string usuario);

		void RegistrarUsuarioLeitor(int numeroInner, int QuantidadeTemplates, byte dedo, string usuario);
		
		void VerificarUsuarioBiometrico(int numeroInner, string usuario);
		void IdentificarUsuarioBiometrico(int numeroInner);
		void VerificarUsuarioTemplate(int numeroInner, string usuario);
		void ReceberTemplateSensorBio(int numeroInner);
		void ConfigurarIdentificacaoVerificacao(int numeroInner, byte identificacao, byte verificacao);
		void EnviarListaUsuariosSemDigital(int numeroInner, ref string[] usuariosSemDigital, int quantidadeDigitos, TipoUsuariosSemDigital Tipo);
		void SolicitarListaUsuariosSemDigital(int numeroInner, int quantidadeDigitos, TipoUsuariosSemDigital Tipo);
		void EnviarAjustesBiometricosNitgen(int numeroInner, byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte capturaAdaptativa, byte timeoutIdentificacao, byte NivelDedoVivo, byte modelo);
		void EnviarAjustesBiometricosCama(int numeroInner, byte segIdentificacao, byte timeoutIdentificacao, byte DedoDuplicado );
		void EnviarAjustesBiometricosSagem(int numeroInner, byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte AcquisitionStrategy);
		void EnviarAjustesBiometricos(int numeroInner, byte[] ajustes);
		
		/// <summary>
		/// With and without a data payload; the payload form passes dados by ref.
		/// </summary>
		void EnviarComando( int numeroInner, byte Comando, ref byte[] dados );
		void EnviarComando( int numeroInner, byte Comando );
		void SolicitarDados(int numeroInner, byte comando, int tamanhoComando);
		void RespostaRequisicao( int numeroInner );		
		void SolicitarLista( int numeroInner);
		void ReceberUsuarioDireto( int numeroInner);
		void ReceberTemplateDireto( int numeroInner);
		
		bool Conectar( int porta );
		bool TestarInner( int primeiroInner);
		/// <summary>
		/// QtdInners returns per-port terminal counts through ref, filled by the call.
		/// </summary>
		bool ConectarCManter( int porta, ref int[] QtdInners );
		void AtivarInterfaceBio( ref InnerInterface innerInterface );
		void Desconectar();

		void ValidarObjBiometrico(int VersaoFirmware, int TipoBiometria, bool Light);
		void ValidarConexao(int numeroInner);
	}
}
