// Stand-in for the fingerprint module inside an Inner terminal (a device, not rebuilt here), the
// part beside ModuloBio.cs: the list of users without fingerprint, the biometric settings and the
// online mode.
// Users without fingerprint: command 125 (Bio250: a count byte, then 5-byte BCD cards) or 129
// (Bio500, Bio1000, variable: two count bytes, then BCD cards) replaces the list it holds; reads
// 224 (Bio250) and 229 (the others) give the cards back as they came, 0xFF after the last.
// Settings: commands 132/133 and request 61 (the step-by-step test mode) keep the settings sent;
// request 61 answers result 1.
// Online mode (TERMINAL_BIO_ONLINE=1, or Online = true; not for the emulated old Nitgen): the
// requests the library awaits as tickets in that mode (count, list, user record, delete, enrol,
// verify, identify, sensor template, insert) are answered at once, after the ack, with a ticket of
// 22 bytes: 13, the request, the result, the family (0 for the old Nitgen), then the fields the
// poll reply would carry, but identify gives the card as 16 ASCII digits, as the library reads it.
// Model, version, configuration, settings and match are still polled.
using System;
using System.Linq;

namespace Stubs
{
    public partial class ModuloBio
    {
        public bool Online = Environment.GetEnvironmentVariable("TERMINAL_BIO_ONLINE") == "1";
        /// <summary>The last settings sent (command 132/133 or request 61), or null.</summary>
        public byte[] Ajustes;
        byte[] semDigital = new byte[0];
        bool novoPedido;
        static readonly byte[] PorBilhete = { 3, 10, 11, 20, 21, 23, 30, 31, 33, 131 };

        /// <summary>Takes the list and settings commands; true when the command was one of them.</summary>
        bool ComandoExtra(byte comando, byte[] d)
        {
            novoPedido = comando == (Antiga ? 120 : 140) || comando == (Emulado ? 121 : 131);
            if (comando == 125 || comando == 129)
            {
                semDigital = d.Skip(comando == 125 ? 1 : 2).ToArray();
                Escrever("sem digital " + HexTexto(semDigital.TakeWhile(b => b != 0xFF).ToArray()));
            }
            else if (comando == 132 || comando == 133)
                GuardarAjustes(d);
            else return false;
            return true;
        }

        /// <summary>The list without fingerprint for reads 224/229, else null.</summary>
        byte[] LerExtra(byte comando, int tamanho)
        {
            if (comando != 224 && comando != 229) return null;
            byte[] r = Enumerable.Repeat((byte)0xFF, tamanho).ToArray();
            Array.Copy(semDigital, r, Math.Min(semDigital.Length, tamanho));
            return r;
        }

        /// <summary>Requests ModuloBio does not know: 61 keeps the settings; any other is not ready (0).</summary>
        byte TratarExtra(byte tipo)
        {
            if (tipo != 61) return 0;
            GuardarAjustes(pedido.Skip(Campos).ToArray());
            return 1;
        }

        void GuardarAjustes(byte[] d)
        {
            Ajustes = d;
            Escrever("ajustes " + HexTexto(d));
        }

        /// <summary>In online mode, the ticket answering the request just taken, else null.</summary>
        public byte[] Bilhete()
        {
            if (!Online || Emulado || !novoPedido) return null;
            novoPedido = false;
            byte tipo = comandoPedido == (Antiga ? 120 : 140) ? pedido[Antiga ? 0 : 1] : comandoPedido;
            if (!PorBilhete.Contains(tipo)) return null;
            byte[] r = Responder(Antiga ? 17 : 18);
            var b = new byte[22];
            b[0] = 13;
            b[1] = tipo;
            b[2] = r[Resultado];
            b[3] = Antiga ? (byte)0 : r[0];
            Array.Copy(r, Campos, b, 4, Math.Min(r.Length - Campos, b.Length - 4));
            if (tipo == 31 && !Antiga && b[2] == 1) Ascii(DeBcd(r.Skip(Campos).Take(8)), 16).CopyTo(b, 4);
            Escrever("bilhete " + HexTexto(b));
            return b;
        }

        static string HexTexto(byte[] b)
        {
            return BitConverter.ToString(b).Replace("-", "");
        }
    }
}
