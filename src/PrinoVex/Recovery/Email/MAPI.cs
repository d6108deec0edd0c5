namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Property value types, as they stand in the type half of a property tag.
    /// </summary>
    public enum PropertyType
    {
        PT_SHORT = 0x0002,
        PT_INT = 0x0003,
        PT_FLOAT = 0x0004,
        PT_DOUBLE = 0x0005,
        PT_LONG = 0x0006,
        PT_SYSTIME = 0x0007,
        PT_ERROR = 0x000A,
        PT_BOOLEAN = 0x000B,
        PT_OBJECT = 0x000D,
        PT_U8 = 0x0014,
        PT_STRING8 = 0x001E,
        PT_UNICODE = 0x001F,
        PT_CLSID = 0x0048,
        PT_BINARY = 0x0102,
        PT_MV_I2 = 0x1002,
        PT_MV_LONG = 0x1003,
        PT_MV_STRING8 = 0x101E,
        PT_MV_UNICODE = 0x101F,
        PT_MV_BINARY = 0x1102
    }

    public static class MAPI
    {
        /// <summary>
        /// Fixed node ids.
        /// </summary>
        public static class NID
        {
            public const long NID_MESSAGE_STORE = 0x21;
            public const long NID_NAME_TO_ID_MAP = 0x61;
            public const long NID_ROOT_FOLDER = 0x122;
        }

        /// <summary>
        /// The node type, in the low five bits of a node id.
        /// </summary>
        public enum NodeIDTypes
        {
            NID_TYPE_NORMAL_FOLDER = 0x02,
            NID_TYPE_NORMAL_MESSAGE = 0x04,
            NID_TYPE_ATTACHMENT = 0x05,
            NID_TYPE_HIERARCHY_TABLE = 0x0D,
            NID_TYPE_CONTENTS_TABLE = 0x0E,
            NID_TYPE_ASSOC_CONTENTS_TABLE = 0x0F
        }
    }
}
