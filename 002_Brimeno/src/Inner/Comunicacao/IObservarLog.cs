/*
 * Log sink taking a raw packet with type, terminal id, IP and timestamp.
 */
using System;

namespace Brimeno.Inner.Comunicacao
{
	public interface IObservarLog
	{
		void Gravar(byte[] pacote, string tipo, int innerId, string ip, DateTime data);
	}
}
