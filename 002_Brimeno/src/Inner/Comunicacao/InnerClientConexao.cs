/*
 * Per-client connection record: the TCP client, its current state, the inner it serves, the inner
 * number and command it waits for, command data, and two flags for whether an exchange finished
 * and with what result. Other code reads and writes these values.
 */
using System.Net.Sockets;
using Brimeno.Inner.Estados;

namespace Brimeno.Inner.Comunicacao
{
    public class InnerClientConexao
    {
        TcpClient cliente;
        EstadoClienteAbstract estado;
        InnerClient innerAtual;
        int numeroInnerAguardando;
        byte comandoEsperado;
        byte[] dadosComando;
        // No exchange is pending on a new connection, so a ticket read first can be acknowledged.
        bool finalizado = true;
        /// <summary>
        /// Starts false until code records how an exchange ended.
        /// </summary>
        bool resultadoFinalizado;


        public TcpClient Cliente
        {
            get { return cliente; }
            set { cliente = value; }
        }
        public EstadoClienteAbstract Estado
        {
            get { return estado; }
            set { estado = value; }
        }
        public InnerClient InnerAtual
        {
            get { return innerAtual; }
            set { innerAtual = value; }
        }
        public int NumeroInnerAguardando
        {
            get { return numeroInnerAguardando; }
            set { numeroInnerAguardando = value; }
        }
        public byte ComandoEsperado
        {
            get { return comandoEsperado; }
            set { comandoEsperado = value; }
        }
        public byte[] comandoDados
        {
            get { return dadosComando; }
            set { dadosComando = value; }
        }
        public bool processoFinalizado
        {
            get { return finalizado; }
            set { finalizado = value; }
        }
        public bool resultadoProcessoFinalizado
        {
            get { return resultadoFinalizado; }
            set { resultadoFinalizado = value; }
        }
    }
}
