using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>
/// The events and the stand-ins' lines kept as text ("Connected 7", "[7] -> 0606001000") for the
/// tests to wait for: whole lines or, peloInicio, lines starting with the text. Every wait is bounded.
/// </summary>
internal class Esperas
{
    private readonly List<string> linhas = new List<string>();
    private readonly bool peloInicio;
    private readonly Func<string, bool> mostrar;

    /// <param name="mostrar">The lines a failed wait lists (all of them when null).</param>
    public Esperas(bool peloInicio = false, Func<string, bool> mostrar = null)
    {
        this.peloInicio = peloInicio;
        this.mostrar = mostrar;
    }

    public void Anotar(string linha)
    {
        lock (linhas) linhas.Add(linha);
    }

    private bool Serve(string linha, string texto)
    {
        return peloInicio ? linha.StartsWith(texto) : linha == texto;
    }

    /// <summary>Waits up to the given seconds for the line and takes it off, so the same line can be waited again.</summary>
    public string Esperar(string texto, int segundos = 5)
    {
        for (DateTime fim = DateTime.Now.AddSeconds(segundos); DateTime.Now < fim; Thread.Sleep(10))
            lock (linhas)
            {
                string l = linhas.FirstOrDefault(x => Serve(x, texto));
                if (l != null && linhas.Remove(l)) return l;
            }
        lock (linhas) Assert.Fail("sem \"" + texto + "\" em: " + string.Join(" | ", mostrar == null ? linhas : linhas.Where(mostrar)));
        return null;
    }

    public bool Viu(string texto)
    {
        lock (linhas) return linhas.Any(x => Serve(x, texto));
    }

    public int Contar(string texto)
    {
        lock (linhas) return linhas.Count(x => Serve(x, texto));
    }
}
