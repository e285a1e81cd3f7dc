/*
 * Reads a stream to its end in 16 KB chunks, then reinterprets the collected bytes as 32-bit
 * integers.
 */
using System.IO;

namespace Tools
{
	public static class StreamTool
    {
        public static int[] GetInts(Stream stream)
        {
        	// Read all bytes to an array.
        	byte[] buffer = new byte[16 * 1024];
        	byte[] bytes;
        	using (MemoryStream ms = new MemoryStream())
        	{
        		int read;
        		while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        		{
        			ms.Write(buffer, 0, read);
        		}
        		bytes = ms.ToArray();
        	}
        	// Copy to int array.
        	int[] numbers = new int[bytes.Length / sizeof(int)];
        	// The length is rounded down: 10 bytes give 2 ints and the last 2 bytes are dropped;
        	// raw bytes are copied in the machine's byte order.
        	System.Buffer.BlockCopy(bytes, 0, numbers, 0, numbers.Length * sizeof(int));

			return numbers;
        }
    }
}
