using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// A node read from the file: its decrypted pages (ByteArrPages) with their heap page maps
    /// (PDataPages), the properties of a property context (DataItems), the columns and rows of a
    /// table context, and its subnodes.
    /// </summary>
    [Serializable]
    public class MessageItem
    {
        /// <summary>
        /// A subnode: either a nested node (attachment object) or raw data.
        /// </summary>
        [Serializable]
        public class ListDNodeItem
        {
            public MessageItem ContDNode;
            public byte[] RawData;
        }

        /// <summary>
        /// A property of a property context: its id, type and value (or heap/subnode reference).
        /// </summary>
        [Serializable]
        public struct listdata
        {
            public int ItemType;
            public int RefType;
            public int RefValue;
        }

        /// <summary>
        /// The page map of a heap page: the start offsets of its allocations, IndexArray[0] = 0.
        /// </summary>
        [Serializable]
        public struct PageData
        {
            public short IndexOffset;
            public short IndexCount;
            public ArrayList IndexArray;
        }

        /// <summary>
        /// BTH header (0xB5) of a property context.
        /// </summary>
        [Serializable]
        public struct _B5Header_Or_BTHHEADER
        {
            public byte Type;
            public byte IdentifierSize;
            public byte ValueSize;
            public byte Level;
            public int RefValue;
        }

        [Serializable]
        public struct _7CCol_Or_TCOLDESC
        {
            public short RefType;
            public short ItemType;
            public short DataOffset;
            public byte Size;
            public byte CEB;
        }

        [Serializable]
        public struct _7CDataElement
        {
            public short RefType;
            public short ItemType;
            public byte[] Data;
        }

        [Serializable]
        public struct _7CHeader_Or_TCINFO
        {
            public byte Signature;
            public byte ColsCount;
            public short[] rgib;
            public int b5Offset_Or_HidRowIndex;
            public int Index2Offset_Or_HnidRows;
            public int unknown_Or_HidIndex;
        }

        public long FileOffset;
        public int Size;
        public int EnryptionType;
        public int IndexOffset;
        public int Type;
        public int RefValue;
        public int MapPageNo;
        public int MapRecordNo;
        public _B5Header_Or_BTHHEADER b5HeaderObj;
        public ArrayList ByteArrPages;
        public ArrayList PDataPages;
        public ArrayList DescIDNodes;
        public ArrayList DataItems = new ArrayList();
        public ArrayList SLNodes;
        public ArrayList SINodes;
        public ArrayList _7CColumns = new ArrayList();
        public ArrayList _7CRows;
        public Dictionary<long, ListDNodeItem> ListDNodesItemsData;
        public DataTable attachmentTable;
        public DataTable recipientTable;
        public DataTable attachmentObjectTable;
    }
}
