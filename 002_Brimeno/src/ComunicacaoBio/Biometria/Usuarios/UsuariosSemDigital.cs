/*
 * Abstract base for building packets of card users without fingerprints. Subclasses supply the
 * packet and list size through PacoteUsuarios and tamanhoLista. The shared helpers cut each card
 * in ListaUsuarios to QuantidadeDigitos, write it as packed BCD bytes, and fill unused bytes with
 * 0xFF.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brimeno.ComunicacaoBio.Biometria.Usuarios
{
    public abstract class UsuariosSemDigital
    {
        int quantidadeDigitos;

        public int QuantidadeDigitos
        {
            get { return quantidadeDigitos; }
            set { quantidadeDigitos = value; }
        }
        byte comando;

        public byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }
        byte comandoReceive;

        public byte ComandoReceive
        {
            get { return comandoReceive; }
            set { comandoReceive = value; }
        }
        int tamanhoListaReceive;

        public int TamanhoListaReceive
        {
            get { return tamanhoListaReceive; }
            set { tamanhoListaReceive = value; }
        }

        List<String> listaUsuarios;

        public List<String> ListaUsuarios
        {
            get { return listaUsuarios; }
            set { listaUsuarios = value; }
        }

        public abstract Byte[] PacoteUsuarios();

        /// <summary>
        /// The string is left-padded to an even length and then read two characters at a time from
        /// the right, each pair parsed as hex. Unused leading bytes stay zero. For example, "12345"
        /// with tamanho 4 becomes "012345", giving {0x00,0x01,0x23,0x45}. The card needs at most
        /// 2*tamanho digits, or i drops below zero.
        /// </summary>
        public byte[] ConverterNumeroCartaoParaBCD(string card, int tamanho)
        {
            byte[] temp = new byte[tamanho];
            int i = temp.Length - 1;
            if (card.Length % 2 != 0)
            {
                card = "0" + card;
            }
            for (int ft = card.Length; ft > 0; ft -= 2)
            {
                temp[i] = Convert.ToByte(int.Parse(card.Substring(ft - 2, 2), NumberStyles.HexNumber));
                i--;
            }
            return temp;
        }
        public void TratarRestantesComFF(int tamanhoArray, Byte[] dados, int posicao)
        {
            // Fills from posicao up to tamanhoArray-1. It does nothing when posicao is already at
            // or past tamanhoArray.
            for (int i = posicao; i < tamanhoArray; i++)
            {
                dados[i] = 0xFF;
            }

        }

        public void TratarTamanhoCartao(int posicao)
        {
            // Keeps only the first QuantidadeDigitos characters. Shorter cards are left untouched.
            if (ListaUsuarios[posicao].Length > QuantidadeDigitos)
                ListaUsuarios[posicao] = ListaUsuarios[posicao].Substring(0, QuantidadeDigitos);
        }

        public abstract int tamanhoLista();
    }
}
