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

        /// <summary>
        /// Both lists start empty rather than null, so callers can add records right away.
        /// </summary>
        public ListasRegistrosClient()
        {
            RegistroOffLine = new List<RegistrosOffLine>();
            RegistrosOnLine = new List<RegistrosOnLine>();
        }
        ~ListasRegistrosClient()
        {
            RegistroOffLine = null;
            RegistrosOnLine = null;
        }
    }
}
