/*
 * Event arguments for a list of enrolled user identifiers from one inner. UltimaLista is true when
 * the list closes the listing, as FinalizarListaUsuarios raises it.
 */
using System.Collections.Generic;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
	public class EventoListaUsuarios : EventoBio
	{
		#region Variaveis
		private List<string> usuarios;
		private bool ultimaLista;
		#endregion

		#region Propriedades
		public List<string> Usuarios
		{
			get { return usuarios; }
			set { usuarios = value; }
		}

		public bool UltimaLista
		{
			get { return ultimaLista; }
			set { ultimaLista = value; }
		}
		#endregion

        public EventoListaUsuarios(int numero, List<string> lista, bool ultimaLista)
        {
            NumeroInner = numero;
            Usuarios = lista;
            UltimaLista = ultimaLista;
        }
	}
}
