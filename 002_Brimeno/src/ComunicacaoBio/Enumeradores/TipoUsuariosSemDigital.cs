/*
 * No explicit values: Bio250 is 0, BioVariavel 3; reordering renumbers them.
 */
namespace Brimeno.ComunicacaoBio.Enumeradores
{
	public enum TipoUsuariosSemDigital{
		Bio250,
		Bio500 ,
		Bio1000, 
		BioVariavel,
	}
}
