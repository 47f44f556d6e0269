using System.Text;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// A command followed by a buffer, which is written after the device answers '~'.
    /// </summary>
    public class BufferCommand : PhocusCommand
    {
        public byte[] BufferContainer { get; private set; }

        public BufferCommand(string strCommandPrefix, string strSendPrefix)
            : base(strCommandPrefix, strSendPrefix)
        {
            BufferContainer = new byte[0];
        }

        public void SetBuffer(string text)
        {
            BufferContainer = Encoding.ASCII.GetBytes(text);
        }
    }
}
