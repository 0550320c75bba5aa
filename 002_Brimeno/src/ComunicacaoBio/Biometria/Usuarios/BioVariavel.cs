/*
 * Packs the card numbers of users without a fingerprint into one packet, sent with command 0x81;
 * the constructor also sets a receive command and an 8000 list size.
 */
using System;
using System.Linq;

namespace Brimeno.ComunicacaoBio.Biometria.Usuarios
{
    public  class BioVariavel :UsuariosSemDigital
    {
        public BioVariavel()
        {
            Comando = 0x81;
            ComandoReceive = 0xE5;
            TamanhoListaReceive = 8000;
        }

        public override byte[] PacoteUsuarios()
        {
            var arrCartoes = (ListaUsuarios.Count * (QuantidadeDigitos / 2) + 2); //Quantidade de cartões multiplicado pelos bytes de cada cartão mais dois (quantidade de cartões)
            // For example, 3 users with QuantidadeDigitos 16 give 3 * 8 + 2 = 26 bytes.
            var pacote = new byte[arrCartoes];
            int posInicial = 2;

            // The user count goes first as a 16-bit value in machine byte order (little-endian on
            // usual hardware). More than 32767 users make Convert.ToInt16 throw OverflowException.
            byte[] arrQtdBytes = BitConverter.GetBytes(Convert.ToInt16(ListaUsuarios.Count));
            byte[] arrConvertido = null;

            Array.Copy(arrQtdBytes, pacote, arrQtdBytes.Length);

            for (int cont = 0; cont < ListaUsuarios.Count; cont++)
            {
                TratarTamanhoCartao(cont);
                // TratarTamanhoCartao runs first for each index. Each card is then left-padded to
                // QuantidadeDigitos digits, converted into half that many bytes and written right
                // after the previous card.
                arrConvertido = ConverterNumeroCartaoParaBCD(ListaUsuarios[cont].PadLeft(QuantidadeDigitos, '0'), (QuantidadeDigitos / 2));
                Array.Copy(arrConvertido, 0, pacote, posInicial, arrConvertido.Length);

                posInicial += arrConvertido.Length;
            }

            // Passes the end of the written data so the helper can handle any bytes after the last
            // card.
            TratarRestantesComFF(arrCartoes, pacote, posInicial);
            return pacote;
        }

        public override int tamanhoLista()
        {
            throw new System.NotSupportedException();
        }
    }
}
