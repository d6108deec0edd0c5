/*
 * Checks candidate block offsets held in the class's marker lists, drops any whose bytes fail a
 * series of structural tests, and records each surviving block as a GenericItem keyed by its block
 * ID in m_genericItemsDictList. validateNormalBC and validateCompressibleBC each walk their list
 * from the end, seek m_fileStream to two bytes before each marker and read through m_BinaryReader,
 * so they share and move that stream's position. The compressible path first passes the bytes
 * through compressibleDecryption, a per-byte table substitution, and strongDecryption offers a
 * position-keyed chain of three tables in the same out-parameter shape. readDescLeafNode reads
 * fixed 32-byte records from a reader the caller has already positioned, folding repeated IDs into
 * child lists. printBeforeMarkerDetails writes every marker list to its own CSV file when a fixed
 * directory exists.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;



namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Writes the fourteen marker lists, in a fixed order, to separate CSV files, each with an
        /// "offset" header line followed by one value per line. Every list has its own directory
        /// check and try block, so one list that fails to write does not stop the later ones. The
        /// method reports nothing to its caller, and it does nothing at all when the directory is
        /// absent.
        /// </summary>
        private void printBeforeMarkerDetails() {

            #region store Before_m_arrIndexMarkLst

            // The directory is never created here, so nothing is written unless it already exists.
            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    // FileInfo.CreateText creates the file or overwrites an existing one, so each
                    // call replaces the output of an earlier run.
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrIndexMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    // The foreach casts each element to long, so an element of any other boxed
                    // type throws; the empty catch swallows that and leaves a partial file behind.
                    foreach (long offset in m_arrIndexMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    // Close flushes the buffered lines to disk; without it, the last lines may
                    // never reach the file.
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrIndexMarkLst

            #region store Before_m_arrDescMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrDescMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrDescMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrDescMarkLst

            #region store Before_m_arrAMapMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrAMapMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrAMapMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrAMapMarkLst

            #region store Before_m_arrPMapMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrPMapMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrPMapMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrPMapMarkLst

            #region store Before_m_arrBCTabNormalMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrBCTabNormalMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrBCTabNormalMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrBCTabNormalMarkLst

            #region store Before_m_arrBCTabCompMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrBCTabCompMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrBCTabCompMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrBCTabCompMarkLst

            #region store Before_m_arrBCTabHighMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrBCTabHighMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrBCTabHighMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrBCTabHighMarkLst

            #region store Before_m_arr7CTabNormalMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arr7CTabNormalMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arr7CTabNormalMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arr7CTabNormalMarkLst

            #region store Before_m_arr7CTabCompMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arr7CTabCompMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arr7CTabCompMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arr7CTabCompMarkLst

            #region store Before_m_arr7CTabHighMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arr7CTabHighMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arr7CTabHighMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arr7CTabHighMarkLst

            #region store Before_m_arrXBlockMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrXBlockMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrXBlockMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrXBlockMarkLst

            #region store Before_m_arrXXBlockMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrXXBlockMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrXXBlockMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrXXBlockMarkLst

            #region store Before_m_arrSLBlockMarkLst

            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrSLBlockMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrSLBlockMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrSLBlockMarkLst

            #region store Before_m_arrSIBlockMarkLst

            // This is the last list dumped; the method then returns, whether or not any file was
            // written.
            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers") == true) {
                StreamWriter objWriter;
                try {
                    FileInfo objFile = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrSIBlockMarkLst.csv");
                    objWriter = objFile.CreateText();
                    objWriter.WriteLine("offset");
                    foreach (long offset in m_arrSIBlockMarkLst) {
                        objWriter.WriteLine("{0}", offset);
                    }
                    objWriter.Close();
                    objWriter = null;

                    objFile = null;
                } catch (Exception) {
                }
            }

            #endregion store Before_m_arrSIBlockMarkLst
        }

        /// <summary>
        /// Returns true without reading any data, so a caller sees success and no marker list is
        /// pruned.
        /// </summary>
        private bool validateStrongBC() {
            return true;
        }
        /// <summary>
        /// Performs compressible decryption as per the given data
        /// </summary>
        /// <param name="p_iSize">Size of the buffer to be Decrypted.</param>
        /// <param name="p_byteBuffer">Output value that carries the decrypted buffer</param>
        /// <param name="p_strm">Output memory stream that carries the decrypted buffer</param>
        /// <param name="p_arrayBinReader">Output binary reader that carries the binary reader for decrypted buffer</param>
        private bool compressibleDecryption(int p_iSize, out byte[] p_byteBuffer,
                                            out Stream p_strm, out BinaryReader p_arrayBinReader) {
            #region Function variables
            int iIndex1, iIndex;
            int ioffset;
            #endregion Function variables
            try {
                #region validate Compressible Blocks

                #region Reads Count Bytes From m_BinaryReader

                // Sizes outside 1..8176 are rejected before any read, so the stream position stays
                // unchanged and all three outputs are null.
                if (p_iSize > 0 && p_iSize <= 8176)
                    p_byteBuffer = m_BinaryReader.ReadBytes(p_iSize);
                else {
                    p_byteBuffer = null;
                    p_strm = null;
                    p_arrayBinReader = null;
                    return false;
                }
                #endregion Reads Count Bytes From m_BinaryReader
                #region perform Compressible Encryption

                // Between them the two loops visit each index from 0 to p_iSize-1 exactly once,
                // the outer one stepping by 512 and the inner one covering up to 512 bytes. If
                // ReadBytes returned fewer than p_iSize bytes near the end of the stream, indexing
                // past the buffer throws, and the catch below returns false.
                for (iIndex = 0; iIndex < p_iSize; iIndex += 512) {
                    for (iIndex1 = 0; (iIndex1 < 512) && ((iIndex + iIndex1) < p_iSize); iIndex1++) {
                        // A byte is always below 256, so "% 512" leaves it unchanged and only the
                        // first 256 table entries are used; a byte of 65 is replaced with
                        // m_arrCompressibleEncryption[65].
                        ioffset = p_byteBuffer[iIndex + iIndex1] % 512;
                        p_byteBuffer[iIndex + iIndex1] = m_arrCompressibleEncryption[ioffset];
                    }
                }
                #endregion perform Compressible Encryption
                #region initialize output values

                // The MemoryStream wraps the same array that was just rewritten in place, so
                // p_byteBuffer and the reader see the same bytes, with the reader starting at
                // position 0.
                p_strm = new MemoryStream(p_byteBuffer);
                p_arrayBinReader = new BinaryReader(p_strm);
                #endregion initialize output values
                #endregion validate Compressible Blocks

                return true;
            } catch (Exception Exe) {
                // On any failure, every output is set to null so that callers can test the return
                // value alone.
                m_objLogFile.Fatal("compressibleDecryption : Exception decrypting compressible decrypion; Exception : " + Exe.Message);
                p_byteBuffer = null;
                p_strm = null;
                p_arrayBinReader = null;
                return false;
            }
        }
        /// <summary>
        /// Performs strong decryption as per the given data
        /// </summary>
        /// <param name="p_iSize">Size of the buffer to be Decrypted.</param>
        /// <param name="p_byteBuffer">Output value that carries the decrypted buffer</param>
        /// <param name="p_strm">Output memory stream that carries the decrypted buffer</param>
        /// <param name="p_arrayBinReader">Output binary reader that carries the binary reader for decrypted buffer</param>
        private bool strongDecryption(int p_iSize, out byte[] p_byteBuffer,
                                            out Stream p_strm, out BinaryReader p_arrayBinReader) {
            #region Function variables
            int iCtr = 0;
            // iCounter is the byte's index within this buffer, not its file offset, and it
            // restarts at 0 on every call. Because p_iSize is at most 8176, this UInt16 never
            // wraps.
            UInt16 iCounter = 0;
            Byte bLowKey, bHighKey;
            Byte comEncryTemp;
            #endregion Function variables
            try {
                #region validate Strong Blocks

                #region Reads Count Bytes From m_BinaryReader

                iCounter = 0;
                // Uses the same 1..8176 bound as compressibleDecryption; rejected sizes read
                // nothing and return null outputs.
                if (p_iSize > 0 && p_iSize <= 8176)
                    p_byteBuffer = m_BinaryReader.ReadBytes(p_iSize);
                else {
                    p_byteBuffer = null;
                    p_strm = null;
                    p_arrayBinReader = null;
                    return false;
                }
                #endregion Reads Count Bytes From m_BinaryReader
                #region Perform Decryption

                for (iCtr = 0; iCtr < p_iSize; iCtr++) {
                    // The low and high bytes of the position counter are the two per-byte keys.
                    // For position 0x0102, bLowKey = 0x02 and bHighKey = 0x01.
                    bLowKey = (byte)(iCounter & 0xff);
                    // The high key is 0 for the first 256 bytes and only becomes nonzero from
                    // position 256 onward.
                    bHighKey = (byte)((iCounter & 0xff00) >> 8);

                    comEncryTemp = p_byteBuffer[iCtr];
                    // Byte arithmetic wraps modulo 256 in the default unchecked context: 0xF0 plus
                    // a low key of 0x20 gives 0x10, which is then used as the table index.
                    comEncryTemp += bLowKey;
                    comEncryTemp = m_arrHighEncryption1[(int)comEncryTemp];
                    comEncryTemp += bHighKey;
                    comEncryTemp = m_arrHighEncryption2[(int)comEncryTemp];
                    // The keys are removed in reverse order of addition: bHighKey is added before
                    // m_arrHighEncryption2 and removed after it, and bLowKey likewise around the whole
                    // chain. Reordering these steps changes the result.
                    comEncryTemp -= bHighKey;
                    comEncryTemp = m_arrCompressibleEncryption[(int)comEncryTemp];
                    comEncryTemp -= bLowKey;

                    // Each byte is decrypted in place, so when this returns, the buffer no longer
                    // holds the raw file bytes.
                    p_byteBuffer[iCtr] = comEncryTemp;
                    // The counter advances once per byte, so bytes with equal values at different
                    // positions use different keys.
                    iCounter++;
                }
                #endregion Perform Decryption
                #region initialize output values

                // Same as in compressibleDecryption: the stream and the reader share the decrypted
                // array.
                p_strm = new MemoryStream(p_byteBuffer);
                p_arrayBinReader = new BinaryReader(p_strm);
                #endregion initialize output values
                #endregion validate Strong Blocks

                return true;
            } catch (Exception Exe) {
                m_objLogFile.Fatal("strongDecryption : Exception decrypting Strong decrypion; Exception : " + Exe.Message);
                p_byteBuffer = null;
                p_strm = null;
                p_arrayBinReader = null;
                return false;
            }
        }
        /// <summary>
        /// Validates every entry of m_arrBCTabCompMarkLst and removes any marker whose block fails
        /// a check or throws. It returns false only when stopped through m_StopFlag or on an outer
        /// exception. Each surviving marker adds or extends an entry in m_genericItemsDictList.
        /// </summary>
        private bool validateCompressibleBC() {
            #region function variables

            int iCtr;
            int iCount = 0;
            int iOffset1 = 0;
            int iOffset2 = 0;
            int iOffset3 = 0;
            int iTempValue;
            int iStatus = 0;
            int iItems = 0;
            long lBlockID = 0;
            long lOffset = 0;
            long lOffset2 = 0;
            long lTotalItems;
            int iItemCtr, iFinalTabMarkerBC;
            long lLength = 0;
            bool bFlag = false;
            GenericItem objGenericItem;
            GenericItem objTmpGenericItem;
            byte[] byteStreamBuffer1 = null;
            Stream objMemoryStream1 = null;
            BinaryReader objArrayBinReader1 = null;
            byte[] byteStreamBuffer11 = null;
            Stream objMemoryStream11 = null;
            BinaryReader objArrayBinReader11 = null;

            #endregion function variables
            try {

                #region validateCompressibleBC

                #region validate Markers

                // The starting count is kept so that the log line can report how many markers were
                // rejected.
                iCount = m_arrBCTabCompMarkLst.Count;
                // Iterating backwards means RemoveAt only shifts entries that have already been
                // visited, so no marker is skipped.
                for (iCtr = m_arrBCTabCompMarkLst.Count - 1; iCtr >= 0; iCtr--) {
                    // A stop request returns at once and leaves the list partly pruned, without
                    // writing the summary log line.
                    if (PSTReaderManager.m_StopFlag == true) return false;
                    try {
                        #region validate Position
                        // Every read starts two bytes before the marker, so a marker at offset 0
                        // or 1 cannot start a block.
                        if ((long)m_arrBCTabCompMarkLst[iCtr] - 2 < 0) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion validate Position

                        #region Initialise Local Variables
                        byteStreamBuffer1 = null;
                        objMemoryStream1 = null;
                        objArrayBinReader1 = null;
                        byteStreamBuffer11 = null;
                        objMemoryStream11 = null;
                        objArrayBinReader11 = null;

                        iOffset1 = 0;
                        iOffset2 = 0;
                        iOffset3 = 0;
                        iTempValue = 0;
                        lBlockID = 0;
                        iStatus = 0;
                        lOffset = 0;
                        iItems = 0;
                        lTotalItems = 0;
                        lOffset2 = 0;
                        lLength = 0;
                        bFlag = false;
                        #endregion Initialise Local Variables
                        #region Extract Block From PST
                        m_fileStream.Position = (long)m_arrBCTabCompMarkLst[iCtr] - 2;
                        // The window is 8176 bytes unless it would reach the end of the file. With
                        // a file length of 100000 and a marker at 95000, 95000+8176 is not below
                        // 100000, so lLength is 5000. A marker beyond the end of the file gives a
                        // value of zero or less, which compressibleDecryption rejects.
                        lLength = (long)m_arrBCTabCompMarkLst[iCtr] + 8176 < m_fileStream.Length ? 8176 : m_fileStream.Length - (long)m_arrBCTabCompMarkLst[iCtr];

                        if (compressibleDecryption((int)lLength, out byteStreamBuffer1, out objMemoryStream1, out objArrayBinReader1) == false) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion Extract Block From PST
                        #region Parse Block
                        iOffset1 = 0; iOffset2 = 0; iOffset3 = 0; iTempValue = 0; lBlockID = 0; iStatus = 0; lOffset = 0; iItems = 0; lTotalItems = 0; lOffset2 = 0;

                        objMemoryStream1.Position = 0;
                        // The first Int16 of the decrypted block is an offset that must leave at
                        // least eight bytes before the end of the window; the checks below rest on
                        // that offset.
                        iOffset1 = (int)objArrayBinReader1.ReadInt16();
                        if (iOffset1 < 0 || iOffset1 > lLength - 2 - 6) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        objMemoryStream1.Position = iOffset1;

                        // The Int16 stored at iOffset1 is an entry count of at least one, and that
                        // many Int16 values must fit in the rest of the window.
                        iItems = objArrayBinReader1.ReadInt16();
                        if (iItems < 1 || iItems > (lLength - iOffset1) / 2) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        // Two is added to the count; the table spans count+2 Int16 values, and its
                        // end is derived from that span. For iOffset1 = 100 and a stored count of
                        // 3, iItems becomes 5, iOffset3 becomes 10 and iOffset2 becomes 110.
                        iItems = iItems + 2;

                        iOffset3 = iItems * 2;
                        iOffset2 = iOffset1 + iOffset3;

                        // iOffset2 equal to lLength passes this check, but the ReadInt16 below
                        // then runs past the buffer and throws, and the catch removes the marker.
                        if (iOffset2 < 0 || iOffset2 > lLength) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }

                        lOffset = iOffset2 + 2;
                        // Rounds lOffset+16 up to a multiple of 64 and steps back 16 bytes to find
                        // the start of a 16-byte trailer. For lOffset = 112, 128/64 gives 2 with
                        // no remainder, so lOffset2 = 112; for lOffset = 120, 136/64 rounds up to
                        // 3, so lOffset2 = 176.
                        lTotalItems = (lOffset + 16) / 64 + (((lOffset + 16) % 64) == 0 ? 0 : 1);
                        lOffset2 = (lTotalItems * 64) - 16;

                        objMemoryStream1.Position = iOffset2;
                        iStatus = objArrayBinReader1.ReadInt16();
                        // The value just after the table must equal iOffset1 or iOffset1-1; any
                        // other value rejects the marker.
                        if (iStatus != iOffset1 - 1 && iStatus != iOffset1) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion Parse Block
                        #region Extract Free Block From PST

                        m_fileStream.Position = (long)m_arrBCTabCompMarkLst[iCtr] - 2;
                        // The trailer is reread as raw file bytes from the same start, not from
                        // the decrypted buffer. A short read near the end of the file rejects the
                        // marker.
                        byteStreamBuffer11 = m_BinaryReader.ReadBytes((int)(lOffset2 + 16));
                        if (byteStreamBuffer11.Length != (lOffset2 + 16)) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        objMemoryStream11 = new MemoryStream(byteStreamBuffer11);
                        if (objMemoryStream11 == null) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        objArrayBinReader11 = new BinaryReader(objMemoryStream11);
                        if (objArrayBinReader11 == null) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion Extract Free Block From PST
                        #region Parse Free Block

                        // The trailer is tried in two layouts. First comes an Int16 at lOffset2
                        // with an Int64 ID at +8. If that Int16 is zero or differs from lOffset,
                        // it falls back to an Int16 at +4 with an Int32 ID at +8, which is
                        // sign-extended into lBlockID.
                        objMemoryStream11.Position = lOffset2;
                        iStatus = objArrayBinReader11.ReadInt16();
                        objMemoryStream11.Position = lOffset2 + 8;
                        lBlockID = objArrayBinReader11.ReadInt64();
                        if (iStatus == 0 || iStatus != lOffset) {
                            objMemoryStream11.Position = lOffset2 + 4;
                            iStatus = objArrayBinReader11.ReadInt16();
                            objMemoryStream11.Position = lOffset2 + 8;
                            lBlockID = objArrayBinReader11.ReadInt32();
                        }
                        // Whichever layout was used last, its Int16 must match lOffset, or the
                        // marker is dropped.
                        if (iStatus != lOffset) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion Parse Free Block
                        #region validate Items and Free Sums

                        // Reads the iItems Int16 values from just after the count, ending at
                        // iOffset2, and requires each to lie between 0 and iOffset1. The first
                        // value out of range rejects the block.
                        objMemoryStream1.Position = iOffset1 + 2;
                        bFlag = false;
                        for (iItemCtr = 0; iItemCtr < iItems; iItemCtr++) {
                            iTempValue = (int)objArrayBinReader1.ReadInt16();
                            if (iTempValue < 0 || iTempValue > iOffset1) {
                                bFlag = true;
                                break;
                            }
                        }

                        if (bFlag == true) {
                            m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion validate Items and Free Sums

                        #region extract Compressible BC
                        objGenericItem = new GenericItem();
                        // The item is recorded at the true block start (marker minus two), and its
                        // size is lOffset, the end of the table plus two, not the length of the
                        // window.
                        objGenericItem.FileOffset = ((long)m_arrBCTabCompMarkLst[iCtr] - 2);
                        objGenericItem.Id = lBlockID;
                        objGenericItem.itemType = BlockType.BCCompType;
                        objGenericItem.size = (int)lOffset;

                        // m_genericItemsDictList is shared with validateNormalBC, so a repeated ID
                        // can come from either kind of block. A repeat is ignored when the entry
                        // or one of its children already has the same offset and size; otherwise
                        // it is appended to that entry's ChildNodes, which is created on first
                        // use.
                        if (m_genericItemsDictList.TryGetValue(lBlockID, out objTmpGenericItem) == true) {
                            bFlag = objTmpGenericItem.FileOffset == objGenericItem.FileOffset && objTmpGenericItem.size == objGenericItem.size;
                            if (objTmpGenericItem.ChildNodes != null) {
                                foreach (GenericItem objChildGenericItem in objTmpGenericItem.ChildNodes) {
                                    if (objChildGenericItem.FileOffset == objGenericItem.FileOffset && objChildGenericItem.size == objGenericItem.size) {
                                        bFlag = true;
                                        break;
                                    }
                                }
                            }
                            if (bFlag == false) {
                                if (objTmpGenericItem.ChildNodes == null)
                                { objTmpGenericItem.ChildNodes = new ArrayList(); }

                                objTmpGenericItem.ChildNodes.Add(objGenericItem);
                            }
                        } else
                            m_genericItemsDictList.Add(objGenericItem.Id, objGenericItem);
                        #endregion extract Compressible BC
                    }
                    #region Removes Invalid Entries
                    catch (Exception) {
                        // Any exception while checking one marker removes just that marker, and
                        // the loop continues with the next lower index.
                        m_arrBCTabCompMarkLst.RemoveAt(iCtr);
                    }
                    #endregion Removes Invalid Entries
                }
                #endregion validate Markers
                #region find Final Count

                // Rejected Node is the starting count minus the number of markers left after
                // pruning.
                iFinalTabMarkerBC = m_arrBCTabCompMarkLst.Count;
                m_objLogFile.Info("validateCompressibleBC : Compressible BC markers verified successfully; Initial Count = " +
                                  iCount.ToString() + " Final Count = " + iFinalTabMarkerBC.ToString() + " Rejected Node = " +
                                  (iCount - iFinalTabMarkerBC).ToString());
                #endregion find Final Count

                #endregion validateCompressibleBC

                return true;
            } catch (Exception Exe) {
                // Only failures outside the per-marker try reach here; the list may already have
                // been partly pruned.
                m_objLogFile.Fatal("validateCompressibleBC : Exception validating compressible BC marker object; Exception : " + Exe.Message);
                return false;
            }
        }

        /// <summary>
        /// Validates every entry of m_arrBCTabNormalMarkLst in the same way as
        /// validateCompressibleBC, with three differences. The bytes are used without decryption,
        /// the window is 8192 bytes, and the trailer is read from the same buffer in a single
        /// layout. Failing markers are removed, and surviving ones are merged into
        /// m_genericItemsDictList.
        /// </summary>
        private bool validateNormalBC() {
            #region function variables
            int iCtr;
            int iCount = 0;
            int iOffset1 = 0;
            int iOffset2 = 0;
            int iOffset3 = 0;
            int iTempValue;
            int iStatus = 0;
            int iItems = 0;
            long lBlockID = 0;
            long lOffset = 0;
            long lOffset2 = 0;
            long lTotalItems;
            int iItemCtr, iFinalTabMarkerBC;
            long lLength = 0;
            bool bFlag = false;
            GenericItem objGenericItem;
            GenericItem objTmpGenericItem;
            byte[] byteStreamBuffer1 = null;
            Stream objMemoryStream1 = null;
            BinaryReader objArrayBinReader1 = null;
            #endregion function variables
            try {

                #region validateNormalBC

                #region validates Markers

                iCount = m_arrBCTabNormalMarkLst.Count;
                // Iterates backwards so that RemoveAt never shifts an entry that has not been
                // visited yet.
                for (iCtr = m_arrBCTabNormalMarkLst.Count - 1; iCtr >= 0; iCtr--) {
                    if (PSTReaderManager.m_StopFlag == true)
                        return false;
                    try {
                        #region Initialise Local Variables
                        byteStreamBuffer1 = null;
                        objMemoryStream1 = null;
                        objArrayBinReader1 = null;
                        iOffset1 = 0;
                        iOffset2 = 0;
                        iOffset3 = 0;
                        iTempValue = 0;
                        lBlockID = 0;
                        iStatus = 0;
                        lOffset = 0;
                        iItems = 0;
                        lTotalItems = 0;
                        lOffset2 = 0;
                        lLength = 0;
                        bFlag = false;
                        #endregion Initialise Local Variables

                        #region Validate Position
                        // Reads start two bytes before the marker, so markers below 2 are dropped.
                        if ((long)m_arrBCTabNormalMarkLst[iCtr] - 2 < 0) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion Validate Position
                        #region Extract Block From PST

                        m_fileStream.Position = (long)m_arrBCTabNormalMarkLst[iCtr] - 2;
                        // For a marker at 95000 in a file of 100000 bytes, 95000+8192 is not below
                        // the length, so lLength is 5000. A marker past the end of the file gives
                        // a count of zero or less, which fails the length check or throws inside
                        // the try.
                        lLength = ((long)m_arrBCTabNormalMarkLst[iCtr] + 8192) < m_fileStream.Length ? 8192 : m_fileStream.Length - (long)m_arrBCTabNormalMarkLst[iCtr];

                        byteStreamBuffer1 = m_BinaryReader.ReadBytes((int)lLength);
                        // ReadBytes returns fewer bytes at the end of the stream, and a short read
                        // rejects the marker.
                        if (byteStreamBuffer1.Length != lLength) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        objMemoryStream1 = new MemoryStream(byteStreamBuffer1);
                        if (objMemoryStream1 == null) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        objArrayBinReader1 = new BinaryReader(objMemoryStream1);
                        if (objArrayBinReader1 == null) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion Extract Block From PST
                        #region Parse Block

                        objMemoryStream1.Position = 0;
                        iOffset1 = (int)objArrayBinReader1.ReadInt16();
                        // The first Int16 is an offset that must leave at least eight bytes before
                        // the end of the window.
                        if (iOffset1 < 0 || iOffset1 > lLength - 2 - 6) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        objMemoryStream1.Position = iOffset1;

                        iItems = objArrayBinReader1.ReadInt16();
                        // The count stored at iOffset1 must be at least one, and that many Int16
                        // values must fit in what remains of the window.
                        if (iItems < 1 || iItems > (lLength - iOffset1) / 2) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        // The table is taken as count+2 Int16 values; a stored count of 3 at
                        // iOffset1 = 100 puts iOffset2 at 110.
                        iItems = iItems + 2;

                        iOffset3 = iItems * 2;
                        iOffset2 = iOffset1 + iOffset3;

                        if (iOffset2 < 0 || iOffset2 > lLength) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }

                        objMemoryStream1.Position = iOffset2;

                        iStatus = objArrayBinReader1.ReadInt16();
                        // The Int16 after the table must equal iOffset1 or iOffset1-1.
                        if (iStatus != iOffset1 - 1 && iStatus != iOffset1) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }

                        lOffset = iOffset2 + 2;
                        // For lOffset = 112, the smallest multiple of 64 holding lOffset+16 is
                        // 128, so the trailer starts at 112. If lOffset2 lands at or past lLength,
                        // the read below throws and the marker is removed.
                        lTotalItems = (lOffset + 16) / 64 + (((lOffset + 16) % 64) == 0 ? 0 : 1);
                        lOffset2 = (lTotalItems * 64) - 16;
                        objMemoryStream1.Position = lOffset2;

                        iStatus = objArrayBinReader1.ReadInt16();
                        // Unlike the compressible path, there is no alternate layout; the Int16 at
                        // lOffset2 must equal lOffset.
                        if (iStatus != lOffset) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }

                        objMemoryStream1.Position = lOffset2 + 8;
                        // The block ID is always read here as an Int64 at trailer offset 8.
                        lBlockID = objArrayBinReader1.ReadInt64();
                        #endregion Parse Block
                        #region Validate Items and Free Sums
                        objMemoryStream1.Position = iOffset1 + 2;
                        bFlag = false;
                        // Every one of the iItems Int16 values from iOffset1+2 up to iOffset2 must
                        // lie between 0 and iOffset1.
                        for (iItemCtr = 0; iItemCtr < iItems; iItemCtr++) {
                            iTempValue = (int)objArrayBinReader1.ReadInt16();
                            if (iTempValue < 0 || iTempValue > iOffset1) {
                                bFlag = true;
                                break;
                            }
                        }

                        if (bFlag == true) {
                            m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                            continue;
                        }
                        #endregion Validate Items and Free Sums
                        #region extract normal BC
                        objGenericItem = new GenericItem();
                        // Records the block start (marker minus two) with size lOffset.
                        objGenericItem.FileOffset = ((long)m_arrBCTabNormalMarkLst[iCtr] - 2);
                        objGenericItem.Id = lBlockID;
                        objGenericItem.itemType = BlockType.BCNorType;
                        objGenericItem.size = (int)lOffset;

                        // A repeated ID becomes a child of the existing entry unless that entry or
                        // one of its children already has the same offset and size. The dictionary
                        // is shared with validateCompressibleBC.
                        if (m_genericItemsDictList.TryGetValue(lBlockID, out objTmpGenericItem) == true) {
                            bFlag = objTmpGenericItem.FileOffset == objGenericItem.FileOffset && objTmpGenericItem.size == objGenericItem.size;
                            if (objTmpGenericItem.ChildNodes != null) {
                                foreach (GenericItem objChildGenericItem in objTmpGenericItem.ChildNodes) {
                                    if (objChildGenericItem.FileOffset == objGenericItem.FileOffset && objChildGenericItem.size == objGenericItem.size) {
                                        bFlag = true;
                                        break;
                                    }
                                }
                            }
                            if (bFlag == false) {
                                if (objTmpGenericItem.ChildNodes == null)
                                { objTmpGenericItem.ChildNodes = new ArrayList(); }

                                objTmpGenericItem.ChildNodes.Add(objGenericItem);
                            }
                        } else
                            m_genericItemsDictList.Add(objGenericItem.Id, objGenericItem);

                        #endregion extract normal BC
                    }
                    #region Removes Invalid Entries
                    catch (Exception) {
                        // An exception rejects only the current marker; the loop goes on.
                        m_arrBCTabNormalMarkLst.RemoveAt(iCtr);
                    }
                    #endregion Removes Invalid Entries
                }
                #endregion validates Markers
                #region find final count

                // Logs the starting count, the final count and their difference.
                iFinalTabMarkerBC = m_arrBCTabNormalMarkLst.Count;
                m_objLogFile.Info("validateNormalBC : Normal BC markers verified successfully; Initial Count = " +
                                  iCount.ToString() + " Final Count = " + iFinalTabMarkerBC.ToString() + " Rejected Node = " +
                                  (iCount - iFinalTabMarkerBC).ToString());
                #endregion find final count
                #endregion validateNormalBC

                return true;
            } catch (Exception Exe) {
                m_objLogFile.Fatal("validateNormalBC : Exception validating  Normal BC marker object; Exception : " + Exe.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns true without reading any data.
        /// </summary>
        private bool validatePMapNode() {
            return true;
        }
        /// <summary>
        /// Returns true without reading any data.
        /// </summary>
        private bool validateAMapNode() {
            return true;
        }
        /// <summary>
        /// Reads up to min(20, ItemCount) records of 32 bytes from p_binReader's current position
        /// into p_DictionaryList. Each record holds an Int64 Id, DescID and ListID, then an Int32
        /// ParentID and Unknown2. Returns false on a null argument, an out-of-range count or a read
        /// exception; records read before an exception stay in the dictionary.
        /// </summary>
        private bool readDescLeafNode(Dictionary<long, BTreeDescLeafNode> p_DictionaryList,
                                      BtreeDescNode p_DNode, BinaryReader p_binReader,
                                      FileStream p_fileStrm) {
            #region function variables
            BTreeDescLeafNode objDescLeaf = new BTreeDescLeafNode();
            // An ItemCount above 20 is rejected outright rather than capped, even though the loop
            // below is capped at 20.
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_DNode.ItemCount < 0 || p_DNode.ItemCount > 20) {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            int iCtr;
            BTreeDescLeafNode TmpNode1, TmpNode2;
            bool bflag;
            bool bflag2;
            #endregion function variables
            try {
                #region Read Values

                for (iCtr = 0; iCtr < 20 && iCtr < p_DNode.ItemCount; iCtr++) {
                    TmpNode1 = new BTreeDescLeafNode();
                    // FileOffset is taken from p_fileStrm before each record, so it is right only
                    // when p_binReader reads from that same stream.
                    TmpNode1.FileOffset = p_fileStrm.Position;
                    TmpNode1.Id = p_binReader.ReadInt64();
                    TmpNode1.DescID = p_binReader.ReadInt64();
                    TmpNode1.ListID = p_binReader.ReadInt64();
                    TmpNode1.ParentID = p_binReader.ReadInt32();
                    TmpNode1.Unknown2 = p_binReader.ReadInt32();
                    TmpNode1.ChildNodes = null;
                    // The mask clears the top bit and the lowest bit: 0x8000000000000023 becomes
                    // 0x22.
                    TmpNode1.DescID = TmpNode1.DescID & 0x7FFFFFFFFFFFFFFE;
                    TmpNode1.ListID = TmpNode1.ListID & 0x7FFFFFFFFFFFFFFE;
                    // A record that fails these bounds is still consumed from the reader but is
                    // not stored, so the next record is read from the correct position.
                    if (TmpNode1.Id >= 33 && TmpNode1.DescID >= 4 && TmpNode1.ListID >= 0 && TmpNode1.ParentID >= 0) {
                        // bflag marks an exact repeat of DescID, ListID and ParentID, found either
                        // in the stored entry or among its children. bflag2 marks an incoming
                        // record whose DescID is higher than the stored one.
                        if (p_DictionaryList.TryGetValue(TmpNode1.Id, out TmpNode2) == true) {
                            bflag = false;
                            bflag2 = false;
                            if (TmpNode2.DescID == TmpNode1.DescID && TmpNode2.ListID == TmpNode1.ListID && TmpNode2.ParentID == TmpNode1.ParentID)
                                bflag = true;
                            if (TmpNode2.DescID < TmpNode1.DescID) {
                                objDescLeaf = new BTreeDescLeafNode();
                                objDescLeaf.DescID = TmpNode1.DescID;
                                objDescLeaf.ListID = TmpNode1.ListID;
                                objDescLeaf.ParentID = TmpNode1.ParentID;
                                objDescLeaf.FileOffset = TmpNode1.FileOffset;
                                objDescLeaf.Unknown2 = TmpNode1.Unknown2;
                                bflag2 = true;
                            }
                            // Children are searched only when the stored entry itself does not
                            // match.
                            if (bflag == false && TmpNode2.ChildNodes != null) {
                                foreach (BTreeDescLeafNode TmpChildNode in TmpNode2.ChildNodes) {
                                    if (TmpChildNode.DescID == TmpNode1.DescID && TmpChildNode.ListID == TmpNode1.ListID && TmpChildNode.ParentID == TmpNode1.ParentID) {
                                        bflag = true;
                                        break;
                                    }
                                }
                            }

                            if (bflag == false) {
                                // When the incoming DescID is higher, the two records swap
                                // contents, so the dictionary entry keeps the highest DescID seen.
                                // If the stored entry has DescID 100 and the new record has 200,
                                // the entry takes the 200 values and the 100 values become a
                                // child. Id and ChildNodes are not swapped.
                                if (bflag2 == true && objDescLeaf != null) {
                                    TmpNode1.DescID = TmpNode2.DescID;
                                    TmpNode1.ListID = TmpNode2.ListID;
                                    TmpNode1.ParentID = TmpNode2.ParentID;
                                    TmpNode1.FileOffset = TmpNode2.FileOffset;
                                    TmpNode1.Unknown2 = TmpNode2.Unknown2;

                                    TmpNode2.DescID = objDescLeaf.DescID;
                                    TmpNode2.ListID = objDescLeaf.ListID;
                                    TmpNode2.ParentID = objDescLeaf.ParentID;
                                    TmpNode2.FileOffset = objDescLeaf.FileOffset;
                                    TmpNode2.Unknown2 = objDescLeaf.Unknown2;
                                }
                                // ChildNodes is created on the first non-duplicate repeat of an
                                // ID.
                                if (TmpNode2.ChildNodes == null)
                                { TmpNode2.ChildNodes = new ArrayList(); }
                                TmpNode2.ChildNodes.Add(TmpNode1);
                            }
                        }
                        else
                            p_DictionaryList.Add(TmpNode1.Id, TmpNode1);
                    }
                }
                #endregion Read Values

                return true;
            } catch (Exception Exe) {
                // Logs the failure and returns false, leaving any records already added in the
                // dictionary.
                m_objLogFile.Fatal("readDescLeafNode : Exception reading desc leaf nodes childs; Exception : " + Exe.Message);
                return false;
            }
        }
    }
}
