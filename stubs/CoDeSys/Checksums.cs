// Stand-in for the host IDE's SDK (_3S.CoDeSys.Compression.Checksums): the CRC-32 of the zip
// format, computed by System.IO.Hashing.
namespace _3S.CoDeSys.Compression.Checksums
{
    public class Crc32
    {
        private readonly System.IO.Hashing.Crc32 crc = new System.IO.Hashing.Crc32();

        public long Value => crc.GetCurrentHashAsUInt32();

        public void Reset()
        {
            crc.Reset();
        }

        public void Update(byte[] buffer)
        {
            crc.Append(buffer);
        }
    }
}
