using System.IO;
using UnityEngine;

/// <summary>
/// Added by MasterExecutor for --pputrace. SNESPPU hands it every register read and write, and it
/// writes one line per event to pputrace.log, as trace.log and spctrace.log are written.
/// </summary>
public class PPUTracer : MonoBehaviour
{
    private StreamWriter _writer;

    private void Awake()
    {
        _writer = new StreamWriter("pputrace.log");
        _writer.AutoFlush = true;
    }

    public void LogEvent(PPUEvent ev)
    {
        _writer.WriteLine(ev.frame + " " + ev.line + " " + ev.dot + " " + (ev.isWrite ? "W " : "R ") + ev.address.ToString("X4") + " " + ev.value.ToString("X2"));
    }

    private void OnDestroy()
    {
        _writer.Close();
    }
}
