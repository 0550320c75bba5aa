/*
 * A shared packet list used as a queue, plus two connection events that carry the inner number
 * and, on connect, its socket.
 */
using System.Collections.Generic;

namespace Brimeno.Inner.Interface
{
    /// <summary>
    /// Packet queue whose add, remove, count, item and clear calls lock the inner list so they
    /// can run from several threads.
    /// </summary>
    public class Collection
    {
        private List<byte[]> envelope;

        public Collection()
        {
            envelope = new List<byte[]>();
        }
        public void Adicionar(byte[] pacote)
        {
            lock (envelope)
            {
                envelope.Add(pacote);
            }
        }

        /// <summary>
        /// Removal is by reference: the first element equal to envelope[index] is removed, which is
        /// the one at index unless the same array was added earlier too. An out-of-range index
        /// throws inside the try and is ignored, so nothing is removed.
        /// </summary>
        public void Remover(int index)
        {
            try
            {
                lock (envelope)
                {
                    envelope.Remove(envelope[index]);
                }
            }
            catch { }
        }

        public long Count()
        {
            lock (envelope)
            {
                return envelope.Count;
            }
        }

        /// <summary>
        /// An out-of-range index returns a new one-byte zero array instead of throwing, and the
        /// lookup and fallback both happen while the list is locked.
        /// </summary>
        public byte[] Item(int index)
        {
            lock (envelope)
            {
                try
                {
                    return envelope[index];
                }
                catch
                {
                    byte[] val = new byte[1];
                    return val;
                }
            }
        }

        public void Limpar()
        {
            lock (envelope)
            {
                envelope.Clear();
            }
        }

        
    }

    public class Disconnected : Evento
    {
        public Disconnected(int numeroInner)
        {
            NumeroInner = numeroInner;
        }
    }

    public class Connected : Evento
    {
        private System.Net.Sockets.Socket cliente;

        public System.Net.Sockets.Socket Cliente
        {
            get { return cliente; }
        }

        /// <summary>
        /// The socket is kept as given and exposed read-only through Cliente.
        /// </summary>
        public Connected(int numeroInner, System.Net.Sockets.Socket cliente)
        {
            NumeroInner = numeroInner;
            this.cliente = cliente;

        }
    }


}
