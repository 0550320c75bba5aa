/*
 * Event data carrying an inner's number and a user count; the count is a short, so larger int
 * values must be narrowed before construction.
 */
#region


#endregion

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoQuantidadeUsuarios : EventoBio
    {
        private short quantidade;

        public short Quantidade
        {
            get { return quantidade; }
            set { quantidade = value; }
        }

        #region Construtores

        public EventoQuantidadeUsuarios(int numeroInner, short quantidade)
        {
            NumeroInner = numeroInner;
            Quantidade = quantidade;
        }
        #endregion
    }
}
