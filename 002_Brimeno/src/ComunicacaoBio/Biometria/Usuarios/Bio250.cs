/*
 * Builds the card list for readers with a fixed 250-entry table. The packet is a count byte of 250
 * followed by each card as 10 digits packed into 5 BCD bytes, 250 × 5 + 1 = 1251 bytes, and
 * TratarRestantesComFF fills the unused slots. The expected list reply is 1250 bytes, 250 × 5.
 */
using System;

namespace Brimeno.ComunicacaoBio.Biometria.Usuarios
{
    public class Bio250 : UsuariosSemDigital
    {
        public Bio250()
        {
            Comando = 0x7c; //124
            ComandoReceive = 0xe0; //224
            TamanhoListaReceive = 1250;
        }

        public override byte[] PacoteUsuarios()
        {
            Comando = 0x7d; //125
            QuantidadeDigitos = 10;
            int pacoteaux = (this.tamanhoLista() * (QuantidadeDigitos / 2)) + 1;
            byte[] pacote = new byte[pacoteaux];
            byte[] cartao = null;
            int cont = 1;
            pacote[0] = Convert.ToByte(this.tamanhoLista());
            for (int i = 0; i < this.ListaUsuarios.Count; i++)
            {
                this.TratarTamanhoCartao(i);
                // Each card is left-padded to 10 digits before packing, so "1234" becomes
                // "0000001234" and takes 5 bytes.
                cartao = this.ConverterNumeroCartaoParaBCD(this.ListaUsuarios[i].PadLeft(QuantidadeDigitos, '0'), QuantidadeDigitos / 2);
                System.Array.Copy(cartao, 0, pacote, cont, cartao.Length);
                cont += cartao.Length;
            }
            TratarRestantesComFF(pacoteaux, pacote, cont);
            return pacote;
        }

        public override int tamanhoLista()
        {
            return 250;
        }
    }
}
