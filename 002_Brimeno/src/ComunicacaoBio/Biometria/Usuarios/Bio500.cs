/*
 * Packs a user list without fingerprints into a fixed block of 500 slots for command 0x81. The
 * block starts with a two-byte count. Each card number is then left-padded with zeros to
 * QuantidadeDigitos and converted to QuantidadeDigitos/2 bytes, and the unused tail goes to
 * TratarRestantesComFF.
 */
#region

using System;
using System.Data;
using System.Text;

#endregion

namespace Brimeno.ComunicacaoBio.Biometria.Usuarios
{
    public class Bio500 : UsuariosSemDigital
    {
        public Bio500()
        {
            Comando = 0x81;
            ComandoReceive = 0xE5;
            TamanhoListaReceive = 8000;
        }

        public override byte[] PacoteUsuarios()
        {
            // Integer division sizes each slot: with 10 digits the block is 500*5+2 = 2502 bytes.
            var tamanho = tamanhoLista()*(QuantidadeDigitos/2) + 2; // pacote de usuários sem digital fingerzip com tamanho total lista
            var pacote = new byte[tamanho];
            var position = 2;

            //tamanho da lista
            var bytesTamanhoLista = BitConverter.GetBytes(Convert.ToInt16(tamanhoLista()));
            // The count 500 is stored as a short in machine byte order, F4 01 on little-endian, at
            // offset 0.
            Array.Copy(bytesTamanhoLista, pacote, bytesTamanhoLista.Length);

            byte[] dataBCD = null;
            for (var i = 0; i < ListaUsuarios.Count; i++)
            {
                TratarTamanhoCartao(i);
                // PadLeft never shortens a number: "42" becomes "0000000042" with 10 digits.
                dataBCD = ConverterNumeroCartaoParaBCD(ListaUsuarios[i].PadLeft(QuantidadeDigitos, '0'), QuantidadeDigitos/2);

                Array.Copy(dataBCD, 0, pacote, position, dataBCD.Length);

                position += dataBCD.Length;
            }
            TratarRestantesComFF(tamanho, pacote, position);

            return pacote;            
        }

        public override int tamanhoLista()
        {
            return 500;
        }
    }
}
