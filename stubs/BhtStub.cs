// Stand-in for the DENSO BHT handy terminal: plays the receiving station of the
// BHT-protocol on the far end of a pseudo-terminal and stores each received file.
// Usage: mono BhtStub.exe <far end of the line> <folder to store files in>
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

class BhtStub
{
    const int SOH = 0x01, STX = 0x02, ETX = 0x03, EOT = 0x04, ENQ = 0x05, ACK = 0x06, NAK = 0x15;

    static Stream input, output;

    static void Main(string[] args)
    {
        // one stream each way: a read-write FileStream on a tty writes back what it has read
        input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        Directory.CreateDirectory(args[1]);
        string name = null;
        int count = 0, size = 0;
        bool program = false;
        var texts = new List<byte[]>();
        for (int c; (c = input.ReadByte()) >= 0; )
        {
            if (c == ENQ) Answer(ACK);
            else if (c == SOH)
            {
                // heading: name(12) count(5) [fields(2) length(2)...] for data files
                string h = Encoding.ASCII.GetString(Block());
                name = null;
                texts.Clear();
                int fields;
                if (h.Length >= 17 && int.TryParse(h.Substring(12, 5), out count))
                {
                    string ext = Path.GetExtension(h.Substring(0, 12).Trim()).ToUpper();
                    program = ext == ".PD4" || ext == ".FN3";
                    if (program && h.Length == 17) { size = ext == ".PD4" ? 128 : 130; name = h.Substring(0, 12).Trim(); }
                    else if (!program && h.Length >= 19 && int.TryParse(h.Substring(17, 2), out fields) && h.Length == 19 + 2 * fields)
                    {
                        size = 0;
                        for (int i = 0; i < fields; i++) size += int.Parse(h.Substring(19 + 2 * i, 2));
                        name = h.Substring(0, 12).Trim();
                    }
                }
                Answer(name != null ? ACK : NAK);
            }
            else if (c == STX)
            {
                byte[] text = Block(name != null ? size : 0);
                bool ok = name != null && text.Length == size && texts.Count < count;
                if (ok) texts.Add(text);
                Answer(ok ? ACK : NAK);
            }
            else if (c == EOT)
            {
                Answer(ACK);
                if (name == null || texts.Count != count) continue;
                using (var file = File.Create(Path.Combine(args[1], name)))
                    foreach (byte[] text in texts)
                    {
                        file.Write(text, 0, text.Length);
                        if (!program) file.Write(new byte[] { 13, 10 }, 0, 2);
                    }
                Console.WriteLine("BHT: received " + name + ", " + texts.Count + " texts");
                name = null;
            }
        }
    }

    // a text may hold any byte, ETX too: the first `length` bytes are taken as they come
    static byte[] Block(int length = 0)
    {
        var block = new MemoryStream();
        for (int c; (c = input.ReadByte()) >= 0 && (block.Length < length || c != ETX); ) block.WriteByte((byte)c);
        return block.ToArray();
    }

    static void Answer(int c)
    {
        output.WriteByte((byte)c);
        output.Flush();
    }
}
