using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net.Appender;
using log4net.Core;
using PrinoVex.Recovery.Email;
using Xunit;

namespace EmailRecovery.Tests
{
    /// <summary>
    /// The readers' marker scan and block checks, on small made-up files that hold just what a
    /// step looks for. Open runs these steps only together with the page checks, so they are
    /// called here one by one.
    /// </summary>
    public class ReaderScanTests
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

        private static object call(PSTReaderManager p_Reader, string p_strMethod, params object[] p_Args)
        {
            return p_Reader.GetType().GetMethod(p_strMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p_Reader, p_Args);
        }

        private static T field<T>(PSTReaderManager p_Reader, string p_strField)
        {
            FieldInfo info = p_Reader.GetType().GetField(p_strField, Private) ?? typeof(PSTReaderManager).GetField(p_strField, Private);
            return (T)info.GetValue(p_Reader);
        }

        /// <summary>
        /// Opens a reader of p_ReaderType on a file of p_iLength zero bytes holding p_Bytes at
        /// p_iOffset.
        /// </summary>
        private static PSTReaderManager openMadeUp(Type p_ReaderType, int p_iLength, int p_iOffset, params byte[] p_Bytes)
        {
            byte[] data = new byte[p_iLength];
            Array.Copy(p_Bytes, 0, data, p_iOffset, p_Bytes.Length);
            string path = Path.Combine(Path.GetTempPath(), "scan-test-" + Guid.NewGuid().ToString("N") + ".pst");
            File.WriteAllBytes(path, data);
            PSTReaderManager reader = (PSTReaderManager)Activator.CreateInstance(p_ReaderType);
            Assert.True((bool)call(reader, "openFile", path));
            File.Delete(path);
            return reader;
        }

        [Theory]
        [InlineData(typeof(PSTReader32Bit))]
        [InlineData(typeof(PSTReader64Bit))]
        public void A_marker_in_the_last_bytes_of_a_chunk_is_recorded_once(Type p_ReaderType)
        {
            // The file is read in chunks of 102400 bytes.
            PSTReaderManager reader = openMadeUp(p_ReaderType, 110000, 102000, 0x80, 0x80);
            Assert.True((bool)call(reader, "findObjectsMarker"));
            Assert.Equal(new object[] { 102000L }, field<ArrayList>(reader, "m_arrIndexMarkLst").ToArray());
            reader.Close();
        }

        [Theory]
        [InlineData(typeof(PSTReader32Bit))]
        [InlineData(typeof(PSTReader64Bit))]
        public void A_subnode_intermediate_block_is_recorded_with_its_own_type(Type p_ReaderType)
        {
            // Two 16-byte entries after the 8-byte header; the trailer at 48 holds the size 40 and,
            // at 56, the block id.
            byte[] block = new byte[64];
            block[0] = 0x02; block[1] = 0x01; block[2] = 2; block[48] = 40; block[56] = 0x36; block[57] = 0x12;
            PSTReaderManager reader = openMadeUp(p_ReaderType, 64, 0, block);
            field<ArrayList>(reader, "m_arrSIBlockMarkLst").Add(0L);
            Assert.True((bool)call(reader, "validateSIBlock"));
            Assert.Equal(BlockType.SIBlockType, field<Dictionary<long, GenericItem>>(reader, "m_genericItemsDictList")[0x1236].itemType);
            reader.Close();
        }

        [Theory]
        [InlineData(typeof(PSTReader32Bit))]
        [InlineData(typeof(PSTReader64Bit))]
        public void The_search_for_lost_blocks_goes_on_past_the_first_one_found(Type p_ReaderType)
        {
            // A block trailer: the size 40, and 8 bytes on the id of a block the index lists.
            PSTReaderManager reader = openMadeUp(p_ReaderType, 4096, 1000, 40, 0, 0, 0, 0, 0, 0, 0, 0x34, 0x12);
            BTreeIndexLeafNode leaf = new BTreeIndexLeafNode();
            leaf.Id = 0x1234;
            leaf.Size = 40;
            field<Dictionary<long, BTreeIndexLeafNode>>(reader, "m_uniqueIndexDictList").Add(leaf.Id, leaf);
            MemoryAppender log = new MemoryAppender();
            log4net.Repository.ILoggerRepository repository = log4net.LogManager.GetRepository(typeof(PSTReaderManager).Assembly);
            log4net.Config.BasicConfigurator.Configure(repository, log);
            Assert.True((bool)call(reader, "findObjectsWithID", new ArrayList { 0x1234L }, 0x1234UL, 0x1234UL));
            ((log4net.Repository.Hierarchy.Hierarchy)repository).Root.RemoveAppender(log);
            Assert.DoesNotContain(log.GetEvents(), e => e.Level >= Level.Error);
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "findObjectsWithID: File scanned successfully");
            reader.Close();
        }
    }
}
