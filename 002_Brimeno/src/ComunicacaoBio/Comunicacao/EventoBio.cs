/*
 * Event arguments carrying the number of the inner an event came from; EventoListaUsuarios builds
 * on it.
 */
using System;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
	public class EventoBio : EventArgs
	{
		#region Variaveis
		private int numerInner;
		#endregion

		#region Propriedades
		public int NumeroInner
		{
			get { return numerInner; }
			set { numerInner = value; }
		}
		#endregion
	}
}
