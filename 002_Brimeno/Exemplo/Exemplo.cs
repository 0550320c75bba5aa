// The library's short example (transport, number mode): listens, waits for a terminal, sends it a
// command, prints every event, acknowledges every ticket, and then takes orders on standard input:
//   enviar <comando> <tamanho>   SendData with that many bytes (0, 1, 2, ...)
//   ler <comando> <tamanho>      ReceiveData; the reply comes in the Data event
//   responder <byte>             SendResponse
//   bilhete online|offline       ReceiveDataNoResponse: the oldest kept ticket of that kind
//   remover                      RemoverConexao
//   sair                         FinishComm (so does the end of the input)
// Numbers are decimal. Start: xvfb-run -a mono Exemplo.exe [porta]   (3570 when not given)
using System;
using System.Threading;
using Brimeno.Inner.Interface;

class Exemplo
{
    static void Main(string[] args)
    {
        var inner = new InnerInterface();
        int numero = 0;
        var conectou = new ManualResetEvent(false);
        inner.OnConnected += (s, e) => { numero = e.NumeroInner; Console.WriteLine("Connected " + numero); conectou.Set(); };
        inner.OnDisconnected += (s, e) => Console.WriteLine("Disconnected " + e.NumeroInner);
        inner.OnAck += (s, e) => Console.WriteLine("Ack " + e.NumeroInner + " comando " + e.Comando);
        inner.OnNack += (s, e) => Console.WriteLine("Nack " + e.NumeroInner + " comando " + e.Comando);
        inner.OnTimeout += (s, e) => Console.WriteLine("Timeout " + e.NumeroInner + " comando " + e.Comando);
        inner.OnData += (s, e) => Console.WriteLine("Data " + e.NumeroInner + " comando " + e.Comando + ": " + BitConverter.ToString(e.Pacote));
        inner.OnTicket += (s, e) =>
        {
            Console.WriteLine("Ticket " + e.NumeroInner + ": " + BitConverter.ToString(e.Pacote));
            e.RespondeuAck = true;
        };
        int porta = args.Length > 0 ? int.Parse(args[0]) : 3570;
        Console.WriteLine("InitComm(" + porta + "): " + inner.InitComm(porta));
        conectou.WaitOne();
        byte[] comando = { 1, 2, 3 };
        Console.WriteLine("SendData(" + numero + ", 16, 3 bytes): " + inner.SendData(numero, 16, ref comando));

        string linha;
        while ((linha = Console.ReadLine()) != null && linha.Trim() != "sair")
        {
            string[] p = linha.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) continue;
            bool ok = false;
            switch (p[0])
            {
                case "enviar":
                    var dados = new byte[int.Parse(p[2])];
                    for (int i = 0; i < dados.Length; i++) dados[i] = (byte)i;
                    ok = inner.SendData(numero, byte.Parse(p[1]), ref dados);
                    break;
                case "ler": ok = inner.ReceiveData(numero, byte.Parse(p[1]), int.Parse(p[2])); break;
                case "responder": ok = inner.SendResponse(numero, byte.Parse(p[1])); break;
                case "remover": ok = inner.RemoverConexao(numero); break;
                case "bilhete":
                    byte[] bilhete = null;
                    ok = inner.ReceiveDataNoResponse(numero, (byte)(p[1] == "online" ? 0xCF : 0xCC), ref bilhete, 0);
                    if (ok) Console.WriteLine(BitConverter.ToString(bilhete));
                    break;
                default: Console.WriteLine("?"); continue;
            }
            Console.WriteLine(p[0] + ": " + ok);
        }
        Console.WriteLine("FinishComm: " + inner.FinishComm());
    }
}
