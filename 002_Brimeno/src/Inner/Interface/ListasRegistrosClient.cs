/*
 * Holds tickets from each equipment in two FIFO queues, online and offline. Guardar sorts an
 * incoming ticket by its first byte, and Retirar hands out the oldest ticket of the queue that the
 * command selects. Both lock the same object, so the two lists are never changed concurrently.
 */
using System.Collections.Generic;
namespace Brimeno.Inner.Interface
{
    public class ListasRegistrosClient
    {
        List<Brimeno.Inner.Interface.RegistrosOffLine> registroOffLine;

        public List<Brimeno.Inner.Interface.RegistrosOffLine> RegistroOffLine
        {
            get { return registroOffLine; }
            set { registroOffLine = value; }
        }
        List<Brimeno.Inner.Interface.RegistrosOnLine> registrosOnLine;

        public List<Brimeno.Inner.Interface.RegistrosOnLine> RegistrosOnLine
        {
            get { return registrosOnLine; }
            set { registrosOnLine = value; }
        }

        public ListasRegistrosClient()
        {
            RegistroOffLine = new List<RegistrosOffLine>();
            RegistrosOnLine = new List<RegistrosOnLine>();
        }
        /// <summary>
        /// Keeps a ticket for ReceiveDataNoResponse: first byte 1 is online, any other offline.
        /// </summary>
        public void Guardar(int numeroInner, byte[] bilhete)
        {
            // Locking on this object is shared with Retirar. An add therefore can't overlap a
            // removal from the same list.
            lock (this)
            {
                // Reading index 0 requires a non-empty ticket.
                if (bilhete[0] == 1)
                    RegistrosOnLine.Add(new RegistrosOnLine { BilheteOnLine = bilhete, NumeroInner = numeroInner });
                else
                    RegistroOffLine.Add(new RegistrosOffLine { BilheteOffLine = bilhete, NumeroInner = numeroInner });
            }
        }

        /// <summary>
        /// Takes out the oldest kept ticket, online for 0xCF and offline for 0xCC; false when none
        /// is kept or for any other command.
        /// </summary>
        public bool Retirar(byte comando, ref byte[] pacote)
        {
            lock (this)
            {
                // Tickets are always taken from index 0 and added at the end, which makes each
                // list first-in, first-out.
                if (comando == 0xcf && RegistrosOnLine.Count > 0)
                {
                    pacote = RegistrosOnLine[0].BilheteOnLine;
                    RegistrosOnLine.RemoveAt(0);
                    return true;
                }
                if (comando == 0xcc && RegistroOffLine.Count > 0)
                {
                    pacote = (byte[])RegistroOffLine[0].BilheteOffLine;
                    RegistroOffLine.RemoveAt(0);
                    return true;
                }
                // When false is returned, the caller's pacote keeps the value it had.
                return false;
            }
        }

        ~ListasRegistrosClient()
        {
            RegistroOffLine = null;
            RegistrosOnLine = null;
        }
    }
}
