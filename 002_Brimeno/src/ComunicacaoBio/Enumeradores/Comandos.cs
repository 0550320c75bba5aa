/*
 * Command bytes for biometric requests and responses, old and current.
 */
namespace Brimeno.ComunicacaoBio.Enumeradores
{
	enum Comandos {
		Requisicao_Biometrica_Antiga = 0x78, //120
		Requisicao_Biometrica = 0x8C, //140
		Resposta_Requisicao_Antiga = 0xDC, //220
		Resposta_Requisicao = 0xF0, //240
	}
}
