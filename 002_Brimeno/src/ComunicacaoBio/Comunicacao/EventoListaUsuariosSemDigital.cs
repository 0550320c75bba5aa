/*
 * Event payload that pairs an Inner number with a list of user strings. The list reference is
 * stored as passed, so later changes to that list show through.
 */
using System.Collections.Generic;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoListaUsuariosSemDigital : EventoBio
    {
        List<string> usuarios;
        public List<string> Usuarios 
        {
            get { return usuarios; }
            set { usuarios = value; }
        }
        public EventoListaUsuariosSemDigital(int numeroInner, List<string> lista)
        {
            NumeroInner = numeroInner;
            this.Usuarios = lista;
        }
    }
}
