/*
 * Event arguments carrying an inner's number and the raw packet bytes.
 */
using System;

namespace Brimeno.Inner.Interface
{
    public class Evento : EventArgs
    {
		private int numerInner;
		private byte[] pacote;

		public int NumeroInner
		{
			get { return numerInner; }
			set { numerInner = value; }
		}

		public byte[] Pacote
		{
			get { return pacote; }
			set { pacote = value; }
		}
	}
}
