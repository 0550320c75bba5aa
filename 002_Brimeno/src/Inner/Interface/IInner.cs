/*
 * COM-visible terminal interface addressed by number; porta and numeroPacote default to 0 when
 * omitted.
 */
using System.Runtime.InteropServices;

namespace Brimeno.Inner.Interface
{
	[ComVisible(true)]
	[Guid("30D70C8C-475B-4591-94B7-0A012C86739D")]
	public interface IInner
	{
		bool InitComm(int porta=0);
		bool FinishComm();
		bool SendData(int numeroInner, byte comando, [In] ref byte[] pacote, byte numeroPacote = 0);
		bool ReceiveDataNoResponse( int numeroInner, byte bytCommand, [In] ref byte[] pacote, int tamanhoResposta );
		bool SendResponse(int numeroInner, byte resposta);		
		/// <summary>
		/// Two ReceiveData overloads; the second also takes a packet, passed by value.
		/// </summary>
		bool ReceiveData(int numeroInner, byte comando, int tamanhoResposta);
        bool ReceiveData(int numeroInner, byte comando, int tamanhoResposta, byte[] pacote);
		bool Conectado(int numeroInner);		
       	bool RemoverConexao( int Inner );
	}
}
