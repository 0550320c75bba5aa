/*
 * Blocking COM interface addressed by terminal number; unlike IInner, its ReceiveData fills the
 * reply into ref pacote for the caller.
 */
using System.Runtime.InteropServices;

namespace Brimeno.Inner.Interface
{
	[ComVisible(true)]
	[Guid("39D70C8A-475B-4591-94B7-0A012C86739D")]
	public interface IBlockingInterface{
		bool InitComm(int porta=0);
		bool FinishComm();
		bool ReceiveDataNoResponse(int numeroInner, byte comando, ref byte[] pacote, int tamanhoResposta);
		bool SendData( int numeroInner, byte comando, [In] ref byte[] pacote, byte numeroPacote = 0);
		bool SendResponse( int numeroInner, byte reposta);
		bool ReceiveData( int numeroInner, byte comando, ref byte[] pacote, int tamanhoResposta );
		bool Conectado( int numeroInner );
	}
}
