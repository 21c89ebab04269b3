/*
 * Parses TI text hex into DataBlock arrays. A line starting with "@" gives a hex start address,
 * other lines give space-separated hex bytes for the current block, and a line starting with "q"
 * ends parsing. ReadFile reads its lines from a file as ASCII, while ReadLines takes lines already
 * in memory; both then run the same loop. A block is emitted only when the next address line
 * arrives or the input ends, so input with no "@" line yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VALTEVO
{
    public class TIHexReader
    {
        public static DataBlock[] ReadFile(string path)
        {
            List<DataBlock> dataBlocks = new List<DataBlock>();
            char[] delimiters = new char[] { ' ' };
            bool first = true;
            uint address = 0;
            List<byte> data = new List<byte>();
            Regex findAddress = new Regex("^@([0-9A-Fa-f]+)$");


            // The whole file is loaded before parsing, so a missing or unreadable path throws
            // before any block is built.
            string[] lines = File.ReadAllLines(path, Encoding.ASCII);
            foreach( string line in lines )
            {
                // Any line beginning with "q" stops the loop, and everything after it is ignored.
                if( line.StartsWith( "q" ) )
                    break;

                if( line.StartsWith( "@" ) )
                {
                    Match address_match = findAddress.Match(line);
                    if (!address_match.Success)
                        throw new Exception(@"invalid file format. cant recognise address: " + line);

                    
                    // The previous address's bytes are flushed only from the second address line
                    // on. Because data is not cleared at the first address, hex bytes that appear
                    // before it are prepended to the first block.
                    if( !first )
                    {
                        dataBlocks.Add(new DataBlock(address, data.ToArray()));
                        data.Clear();
                    }
                    else
                        first = false;

                    
                    // The hex text is parsed as int and cast to uint, so eight-digit addresses
                    // with the top bit set keep their bits. For example, "@8400" gives 0x8400
                    // (33792). More than eight digits throws.
                    address = (uint)int.Parse(address_match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    // RemoveEmptyEntries makes blank lines and repeated spaces add nothing. Only
                    // spaces split tokens, so a tab inside a line makes that token fail to parse.
                    string[] bytes = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    foreach ( string bytestring in bytes )
                    {
                        // Each token is one hex byte; for example, "3A" adds 58.
                        byte b = (byte)int.Parse( bytestring, System.Globalization.NumberStyles.HexNumber );
                        data.Add( b );
                    }
                }
            }

            // Closes the last block, which has no following address line to trigger it.
            if( !first )
            {
                dataBlocks.Add(new DataBlock(address, data.ToArray()));
                data.Clear();
            }


            return dataBlocks.ToArray();
        }

        /// <summary>
        /// Same parser as ReadFile, applied to caller-supplied lines instead of file contents.
        /// </summary>
        public static DataBlock[] ReadLines(string[] lines)
        {
            List<DataBlock> dataBlocks = new List<DataBlock>();
            char[] delimiters = new char[] { ' ' };
            bool first = true;
            uint address = 0;
            List<byte> data = new List<byte>();
            Regex findAddress = new Regex("^@([0-9A-Fa-f]+)$");

            foreach (string line in lines)
            {
                if (line.StartsWith("q"))
                    break;

                if (line.StartsWith("@"))
                {
                    Match address_match = findAddress.Match(line);
                    if (!address_match.Success)
                        throw new Exception(@"invalid file format. cant recognise address: " + line);


                    if (!first)
                    {
                        dataBlocks.Add(new DataBlock(address, data.ToArray()));
                        data.Clear();
                    }
                    else
                        first = false;


                    address = (uint)int.Parse(address_match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    string[] bytes = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string bytestring in bytes)
                    {
                        byte b = (byte)int.Parse(bytestring, System.Globalization.NumberStyles.HexNumber);
                        data.Add(b);
                    }
                }
            }

            if (!first)
            {
                dataBlocks.Add(new DataBlock(address, data.ToArray()));
                data.Clear();
            }


            return dataBlocks.ToArray();
        }
    }
}
