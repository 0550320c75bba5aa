/*
 * Outcome of one exchange with an inner: which inner, which command byte, the packet and whether
 * the result was ACK, NACK, timeout or data.
 */
namespace Brimeno.Inner.Interface
{
	public class RespostaInner
	{
		#region Atributos
		private long numeroInner;
		private byte comando;
		private byte[] pacote;
		private Respostas resposta;
		#endregion

		#region Propriedades
		public long NumeroInner
		{
			get { return numeroInner; }
			set { numeroInner = value; }
		}
		public byte Comando
		{
			get { return comando; }
			set { comando = value; }
		}
		public byte[] Pacote
		{
			get { return pacote; }
			set { pacote = value; }
		}
		public Respostas Resposta
		{
			get { return resposta; }
			set { resposta = value; }
		}
		#endregion

		#region Enumerador
		/// <summary>
		/// The members have fixed explicit values 0 to 3.
		/// </summary>
		public enum Respostas
		{
			ACK = 0,
			NACK = 1,
			Timeout = 2,
			Data = 3
		}
		#endregion
	}
}
