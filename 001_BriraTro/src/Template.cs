/*
 * Holds one user's enrollment data and writes it to a Jet OLE DB database in SalvarDados. The card
 * number is zero-padded to 16 characters in every UsuariosBioLM query, and the row is deleted and
 * reinserted rather than updated. The Codigo read back from that row links the user into each Bio
 * table listed in listInner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Threading;

namespace BriraTro
{
    public class Template
    {
        public string usuario { get; set; }
        public string Template1 { get; set; }
        public string Template2 { get; set; }
        public string banco { get; set; }
        public string senha { get; set; }

        /// <summary>
        /// Numbers of the Bio tables the user is linked into; Program fills it from the arguments
        /// after the fourth.
        /// </summary>
        public List<int> listInner { get; set; }

        //Salvar o Banco de Dados
        public void SalvarDados()
        {
            OleDbConnection conn = null;
            OleDbDataReader dr = null;
            try
            {
                conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + @"Data Source= " + this.banco + ";Jet OLEDB:Database Password= " + this.senha + ";");
                conn.Open();

                OleDbCommand com = new OleDbCommand
                {
                    Connection = conn,
                    CommandText = "delete * from UsuariosBioLM Where Cartao = ? "
                };
                // Deleting first makes a repeat enrollment replace the user's row; the padding
                // turns "123" into "0000000000000123".
                com.Parameters.AddWithValue("@Cartao", this.usuario.PadLeft(16, '0'));
                com.ExecuteNonQuery();

                Thread.Sleep(100);

                com.Parameters.Clear();
                com.CommandText = "INSERT INTO UsuariosBioLM (Cartao, Template1 , Template2) VALUES ( ? , ? , ?)";
                com.Parameters.AddWithValue("@Cartao", this.usuario.PadLeft(16, '0'));
                com.Parameters.AddWithValue("@Template1", this.Template1);
                com.Parameters.AddWithValue("@Template2", this.Template2);
                com.ExecuteNonQuery();

                Thread.Sleep(100);

                com.Parameters.Clear();
                com.CommandText = "Select Codigo FROM UsuariosBioLM  WHERE Cartao = ?";
                com.Parameters.AddWithValue("@Cartao", this.usuario.PadLeft(16, '0'));
                dr = com.ExecuteReader();
                // If no row is found for the card, no Bio table is touched.
                if (dr.Read())
                {
                    int CodigoUsuario = dr.GetInt32(0);
                    // The reader is closed before com2 runs because the same connection cannot
                    // execute other commands while a reader is open on it.
                    dr.Close();

                    for (int index = 0; index < this.listInner.Count; index++)
                    {                        
                        OleDbCommand com2 = new OleDbCommand
                        {
                            Connection = conn
                        };

                        // Each number is padded to two digits to build the table name, so 3
                        // targets Bio03 and 12 targets Bio12; deleting before inserting keeps one
                        // row per user in each table.
                        com2.CommandText = string.Format("DELETE * from Bio{0} Where CodigoUsuario = {1} ", this.listInner[index].ToString().PadLeft(2, '0'), CodigoUsuario);
                        com2.ExecuteNonQuery();

                        Thread.Sleep(100);

                        com2.CommandText = string.Format("INSERT INTO Bio{0} (CodigoUsuario) VALUES ( {1})", this.listInner[index].ToString().PadLeft(2, '0'), CodigoUsuario);                        
                        com2.ExecuteNonQuery(); 
                    }
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on both success and failure, so the reader and connection are closed even
                // when a command throws.
                if (dr != null) dr.Close();
                if (conn != null) conn.Close();
            }
        }

    }
}
