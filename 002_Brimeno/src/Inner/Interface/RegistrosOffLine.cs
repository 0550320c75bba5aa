/*
 * Plain record of one offline ticket: the Inner number, the ticket, the read and write pointer
 * addresses as strings, and a flag for whether it has been read.
 */
using System;

namespace Brimeno.Inner.Interface
{
    public class RegistrosOffLine
    {
        int numeroInner;
        public int NumeroInner
        {
            get { return numeroInner; }
            set { numeroInner = value; }
        }

        /// <summary>
        /// Typed as System.Array, so any element type fits and readers must cast.
        /// </summary>
        Array bilheteOffLine;
        public Array BilheteOffLine
        {
            get { return bilheteOffLine; }
            set { bilheteOffLine = value; }
        }

        string enderecoPonteiroLeitura;
        public string EnderecoPonteiroLeitura
        {
            get { return enderecoPonteiroLeitura; }
            set { enderecoPonteiroLeitura = value; }
        }

        string enderecoPonteiroEscrita;
        public string EnderecoPonteiroEscrita
        {
            get { return enderecoPonteiroEscrita; }
            set { enderecoPonteiroEscrita = value; }
        }

        bool lido;
        public bool Lido
        {
            get { return lido; }
            set { lido = value; }
        }

    }
}
