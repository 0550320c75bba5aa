/*
 * Protocol variants keyed to firmware version, reader maker and light board, as each Description
 * states; every IBiometriaBrimeno member takes one of them first.
 */
using System.ComponentModel;

namespace Brimeno.ComunicacaoBio.Enumeradores
{
	/// <summary>
	/// Values are implicit, 0 to 6 in declaration order, so inserting a member shifts every later
	/// value.
	/// </summary>
	public enum TypeComunicacaoBio {
		[Description("Trata versões de firmware inferior a 5.xx somente Nitgen e placa fim light")]
		ModeloEmuladoLight,
		[Description("Trata versões de firmware inferior a 5.xx somente Nitgen e não light")]
		ModeloEmulado,
		[Description("Trata versões de firmware inferior a 5.21 somente Nitgen")]
		ModeloNaoEmulado,
		[Description("Trata versões de firmware superior a 5.21 para Nitgen")]
		ModeloNitgen,
		[Description("Trata versões de firmware superior a 5.21 para Cama")]
		ModeloCama,
		[Description("Trata versões de firmware superior a 5.21 para Cama Envia somente 140")]
		ModeloCamaDireto,
		[Description("Linha Controle Catraca - Trata versões de firmware superior a 6.00 para Sagem Envia somente 140")]
		ModeloSagem,
	}
}
