/*
 * Same operations as IInner, but terminals are addressed by IP string; it has no Conectado.
 */
using System.Runtime.InteropServices;

namespace Brimeno.Inner.Interface
{
	public interface IInnerIP
	{
		bool InitComm(int porta = 0);
		bool FinishComm();
		bool SendData(string ipInner, byte comando, [In] ref byte[] pacote, byte numeroPacote = 0 );
		bool ReceiveDataNoResponse(string ipInner, byte bytCommand, [In] ref byte[] pacote, int tamanhoResposta );
		bool SendResponse(string ipInner, byte resposta);
		bool ReceiveData(string ipInner, byte comando, int tamanhoResposta);
        bool RemoverConexao(string ipInner);
	}
}
