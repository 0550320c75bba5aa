using System.Runtime.InteropServices;
using Brimeno.ComunicacaoBio.Enumeradores;

namespace Brimeno.ComunicacaoBio.Comunicacao.Interface
{
	public interface IBiometriaBrimeno
	{
		/// <summary>
		/// Two-template form; MontarInclusao1Template below is the same request with only
		/// templateA.
		/// </summary>
		byte[] MontarInclusao( TypeComunicacaoBio tipo, string usuario, [In] ref byte[] templateA, [In] ref byte[] templateB, [In, Out] ref byte comando);
		byte[] MontarInclusao1Template( TypeComunicacaoBio tipo, string usuario, [In] ref byte[] templateA, [In, Out] ref byte comando);
		byte[] MontarRequisicao( TypeComunicacaoBio tipo, byte requisicao, [In, Out] ref byte comando );
		byte[] MontarSolicitarListaUsuarios( TypeComunicacaoBio tipo, int pacote, [In, Out] ref byte comando );
		byte[] MontarSolicitarTemplate( TypeComunicacaoBio tipo, string usuario, [In, Out] ref byte comando );
		byte[] MontarExclusaoUsuario( TypeComunicacaoBio tipo, string usuario, [In, Out] ref byte comando );
		byte[] MontarGravarUsuarioPeloLeitor(TypeComunicacaoBio tipo, byte solicitacao, [In, Out] ref byte comando);
		byte[] MontarVerificarUsuario(TypeComunicacaoBio tipo, string usuario, [In, Out] ref byte comando);
		byte[] ReceberTemplateSensor(TypeComunicacaoBio tipo, [In, Out] ref byte comando);
		byte[] ConfigurarIdentificacaoVerificacao(TypeComunicacaoBio tipo, byte identificacao, byte verificacao, [In, Out] ref byte comando);
		byte[] MontarAjustesBiometricos( TypeComunicacaoBio tipo, ref byte[] pacote, [In, Out] ref byte comando);
		/// <summary>
		/// Builds no packet: it only reports, through its two refs, the command byte and the length
		/// to expect for a reply.
		/// </summary>
		void MontarSolicitacaoResposta( TypeComunicacaoBio tipo, [In, Out] ref byte comando, [In, Out] ref short tamanho);

		string TratarRespostaModeloPlaca(TypeComunicacaoBio tipo, [In] ref byte[] pacote);
		string TratarRespostaVersaoPlacaFim(TypeComunicacaoBio tipo, [In] ref byte[] pacote);
		short TrataNumeroUsuarios(TypeComunicacaoBio tipo, [In] ref byte[] pacote);
		/// <summary>
		/// Besides the status byte, reports this packet's number, the total packet count and the
		/// packet size, so a caller can tell how many more list packets to request.
		/// </summary>
		byte TratarRespostaListaUsuarios(TypeComunicacaoBio tipo, [In] ref byte[] pacote, [In, Out] ref byte numeroPacote, [In, Out] ref byte qtdPacotes, [In, Out] ref short tamanhoPacote );
		byte TratarRespostaTemplate( TypeComunicacaoBio tipo, [In] ref byte[] pacote, [In, Out] ref short tamanhoTemplate );
		/// <summary>
		/// Splits one received packet into the user and its two templates, all returned through the
		/// refs.
		/// </summary>
		void TratarTemplatesRecebidos(TypeComunicacaoBio tipo, [In] ref byte[] pacote, [In, Out] ref string usuario, [In, Out] ref byte[] template1, [In, Out] ref byte[] template2);
		byte TratarRespostaExlusao(TypeComunicacaoBio tipo, [In] ref byte[] pacote);
		/// <summary>
		/// Unlike the other parsers it also takes a user count, numeroUsuarios, as input.
		/// </summary>
		byte TratarRespostaInclusaoLeitor(TypeComunicacaoBio tipo, [In] ref byte[] pacote, short numeroUsuarios);
		byte TratarRespostaDedoSensor(TypeComunicacaoBio tipo, [In] ref byte[] pacote);
		byte TratarRespostaVerificacao(TypeComunicacaoBio tipo, [In] ref byte[] pacote);
		byte TratarRespostaIdentificacao(TypeComunicacaoBio tipo, [In] ref byte[] pacote, [In, Out] ref string usuario);
		byte TratarTamanhoTemplateSensor(TypeComunicacaoBio tipo, [In] ref byte[] pacote, [In, Out] ref short tamanho);
		byte TratarRespConfigIdentificacaoVerificacao(TypeComunicacaoBio tipo, [In] ref byte[] pacote);
		byte TratarRespostaRequisicao(TypeComunicacaoBio tipo, [In] ref byte[] pacote);
	}
}
