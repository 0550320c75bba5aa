/*
 * Event data for a ticket: the terminal number, the raw packet and a RespondeuAck flag, all set by
 * the constructor; BlockingInterface copies the packet into its per-terminal ticket queues.
 */
namespace Brimeno.Inner.Interface
{
    public class Ticket : Evento
    {
        private bool respondeuAck;

        public Ticket(int numeroInner, byte[] pacote, bool respondeuAck)
        {
            this.NumeroInner = numeroInner;
            this.Pacote = pacote;
            this.RespondeuAck = respondeuAck;
        }

        public bool RespondeuAck
        {
            get
            {
                return this.respondeuAck;
            }
            set
            {
                this.respondeuAck = value;
            }
        }
    }
}
