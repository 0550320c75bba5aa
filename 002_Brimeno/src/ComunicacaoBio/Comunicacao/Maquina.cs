/*
 * Drives every registered EquipamentoInner through its current state on one background thread.
 * Iniciar sets executando and starts MaquinaOnline. On each pass MaquinaOnline calls each inner's
 * EstadoAtual.Processar under a lock on this object, pauses 1 ms and calls RemoverInners. States
 * reach the shared instance through getInstance and the port through comunicacao, which
 * IniciarComunicacaoInner creates only once. The loop stops when executando turns false or
 * ListInner is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.Inner.Interface;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class Maquina
    {
        private static Maquina instace;

        private bool executando;
        private bool conectado;
        private int tempoEspera;
        private List<EquipamentoInner> inners;
        private List<int> innersRemover;
        private ComunicacaoInner comunicao;
        private bool modoOnline = false;

        public bool Executando
        {
            get { return executando; }
            set { executando = value; }
        }

        public bool Conectado
        {
            get { return conectado; }
            set { conectado = value; }
        }

        public int TempoEspera
        {
            get { return tempoEspera; }
            set { tempoEspera = value; }
        }

        public List<EquipamentoInner> ListInner
        {
            get { return inners; }
            set { inners = value; }
        }

        public List<int> InnerRemover
        {
            get { return innersRemover; }
            set { innersRemover = value; }
        }

        public ComunicacaoInner comunicacao
        {
            get { return comunicao; }
            set { comunicao = value; }
        }

        public bool ModoOnline
        {
            get { return modoOnline; }
            set { modoOnline = value; }
        }


        public static Maquina getInstance()
        {
            instace = instace ?? new Maquina();
            return instace;
        }

        public Maquina()
        {
            // The 120 set here is replaced by 11 each time MaquinaOnline starts.
            tempoEspera = 120;
            inners = new List<EquipamentoInner>();
            innersRemover = new List<int>();
        }
        
        public void Iniciar()
        {
            // This is set before the thread starts so the first loop check passes; a background
            // thread does not keep the process alive.
            executando = true;
            Thread maquinaThread = new Thread(new ThreadStart(MaquinaOnline));
            maquinaThread.IsBackground = true;
            maquinaThread.Start();
        }

        public void MaquinaOnline()
        {
            ComunicacaoInner porta = comunicacao;
            try
            {
                tempoEspera = 11;
                while (executando)
                {
                    try
                    {
                        // An empty list leaves the loop with executando still true, so the finally
                        // block keeps both the list and the port. Only a stop that sets executando
                        // to false makes it clean up.
                        if (getInstance().ListInner.Count > 0)
                        {
                            // Other code changing ListInner without this lock during the foreach
                            // makes the foreach throw, and the catch below then ends the pass.
                            lock (this)
                            {
                                foreach (EquipamentoInner inner in getInstance().ListInner)
                                {
                                    // Inners without a state are skipped; whatever state Processar
                                    // leaves in EstadoAtual runs on the next pass.
                                    if (inner.EstadoAtual != null)
                                        inner.EstadoAtual.Processar(inner);
                                }
                            }
                            Thread.Sleep(1);
                            RemoverInners();
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch(Exception e)
                    {
                        // An exception from one inner skips the rest of that pass; it is written
                        // to the console and looping continues.
                        Console.Write("Maquina "+e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                executando = false;
            }
            finally
            {
                // The list is cleared and the port closed, whether the loop ended normally or by
                // error, unless a new run has started meanwhile (under the same lock as Iniciar's
                // list changes); the port is the one this run ran with, while it is still the
                // machine's. In online mode the port is the caller's and stays open.
                lock (this)
                {
                    if (!executando)
                    {
                        getInstance().ListInner.Clear();
                        if (porta != null && porta == comunicacao && !ModoOnline)
                            porta.FecharPortaComunicacao();
                    }
                }
            }
        }

        /// <summary>
        /// This overload always sets ModoOnline, so the finally block leaves the port open; the
        /// caller's interface is used only when no ComunicacaoInner exists yet.
        /// </summary>
        public void IniciarComunicacaoInner(ref InnerInterface innerInterface)
        {
            ModoOnline = true;
            if (comunicacao == null)
            {
                comunicacao = new ComunicacaoInner(ref innerInterface);
                comunicacao.Inicializar();
            }
        }

        /// <summary>
        /// Here ModoOnline follows the argument, and a fresh InnerInterface is built only when a
        /// port must be created.
        /// </summary>
        public void IniciarComunicacaoInner(bool online)
        {
            ModoOnline = online;
            if (comunicacao == null)
            {
                InnerInterface innerInterface = new InnerInterface();
                comunicacao = new ComunicacaoInner(ref innerInterface);
                comunicacao.Inicializar();
            }
        }

        private void RemoverInners()
        {
            try
            {
                foreach (int inner in InnerRemover)
                {
                    InnerRemover.Remove(inner);
                }
            }
            catch { }
        }

    }
}
