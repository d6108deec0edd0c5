using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// A validated index (block B-tree) page, with its raw bytes.
    /// </summary>
    [Serializable]
    public class BTreeIndexNode
    {
        public long FileOffset;
        public int Level;
        public int ItemCount;
        public int NodeCRC;
        public ArrayList Childs;
        public byte[] Data;
    }

    /// <summary>
    /// A validated descriptor (node B-tree) page, with its raw bytes.
    /// </summary>
    [Serializable]
    public class BtreeDescNode
    {
        public long FileOffset;
        public int Level;
        public int ItemCount;
        public int NodeCRC;
        public ArrayList Childs;
        public byte[] Data;
    }

    /// <summary>
    /// A block B-tree leaf entry: block id, file offset and size of the block. Other copies of the
    /// same id found in the file are kept in ChildNodes.
    /// </summary>
    [Serializable]
    public class BTreeIndexLeafNode
    {
        public long FileOffset;
        public long Id;
        public long Offset;
        public int Size;
        public int Unknown;
        public int AllocTableOffset;
        public ArrayList ChildNodes;
    }

    /// <summary>
    /// A node B-tree leaf entry: node id, data block id, subnode block id and parent node id. Other
    /// copies of the same id are kept in ChildNodes.
    /// </summary>
    [Serializable]
    public class BTreeDescLeafNode
    {
        public long FileOffset;
        public long Id;
        public long DescID;
        public long ListID;
        public long ParentID;
        public int Unknown2;
        public ArrayList ChildNodes;
    }

    [Serializable]
    public class SubnodeLeafEntry
    {
        public long FileOffset;
        public long Id;
        public long DescID;
        public long ListID;
    }

    [Serializable]
    public class SubnodeIntermediateEntry
    {
        public long FileOffset;
        public long Id;
        public long DescID;
    }

    public enum BlockType
    {
        BCNorType,
        BCCompType,
        _7CNorType,
        _7CCompType,
        XBlockType,
        XXBlockType,
        SLBlockType,
        SIBlockType
    }

    /// <summary>
    /// A block found by its marker while scanning the file.
    /// </summary>
    [Serializable]
    public class GenericItem
    {
        public long FileOffset;
        public long Id;
        public BlockType itemType;
        public int size;
        public ArrayList ChildNodes;
    }

    /// <summary>
    /// One entry of the name-to-ID map: iMap is the property id it defines, iValue the numeric
    /// name (or -1 when the name is the string in data).
    /// </summary>
    [Serializable]
    public class NameToIDEntry
    {
        public int iExtended;
        public int iType;
        public int iMap;
        public int iValue;
        public string data;
    }

    /// <summary>
    /// What a scanning thread works on: its own stream over the file, its range and the event it
    /// sets when done.
    /// </summary>
    public class threadParam
    {
        public FileStream fstream;
        public long startPos;
        public long endPos;
        public ManualResetEvent doneEvent;
    }

    public class lostObj
    {
        public long offset;
        public ArrayList childOffsets;
    }
}
