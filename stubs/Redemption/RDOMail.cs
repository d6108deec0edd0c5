// Stands in for the Redemption COM library (Interop.Redemption), which this machine lacks; this
// stand-in is deliberate and not a defect. RDOMail is the base of every stand-in item: Save()
// writes a line to the store's listing, SaveAs() writes an RFC 822 message (MimeKit), an Outlook
// .msg (MsgKit) or, for contacts and distribution lists, a vCard 3.0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MimeKit;

namespace Redemption
{
    public class RDOMail
    {
        internal RDOFolder m_ParentFolder;
        private readonly RDORecipients m_Recipients = new RDORecipients();
        private readonly RDOAttachments m_Attachments = new RDOAttachments();

        public RDOMail()
        {
            MessageClass = "IPM.Note";
        }

        public string MessageClass { get; set; }
        public string Subject { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime ReceivedTime { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public string RTFBody { get; set; }
        public string Categories { get; set; }
        public bool Sent { get; set; }

        public RDORecipients Recipients
        {
            get { return m_Recipients; }
        }

        public RDOAttachments Attachments
        {
            get { return m_Attachments; }
        }

        /// <summary>
        /// Stores the item in its folder: one listing line with folder path, message class, subject.
        /// </summary>
        public void Save()
        {
            // Unlike Redemption, which saves the whole message into the store, this stub stores
            // nothing of the body, recipients or attachments: only folder path, message class and
            // subject reach writeLine. An item whose m_ParentFolder was never set by RDOItems.Add
            // fails here with a NullReferenceException.
            m_ParentFolder.m_Store.writeLine("Item", m_ParentFolder.m_strFolderPath, MessageClass, Subject);
        }

        /// <summary>
        /// Writes the item to p_Path as rdoSaveAsType p_Type (olRFC822, olMSG, olVCard).
        /// </summary>
        public void SaveAs(string p_Path, object p_Type)
        {
            // Only olRFC822, olMSG and olVCard are handled, and a null type counts as olMSG. Any
            // other number, such as Redemption's plain-text, HTML or Unicode MSG formats, throws
            // NotSupportedException here instead of producing a file.
            rdoSaveAsType saveAsType = p_Type == null ? rdoSaveAsType.olMSG : (rdoSaveAsType)Convert.ToInt32(p_Type);
            switch (saveAsType)
            {
                case rdoSaveAsType.olRFC822: writeRFC822(p_Path); break;
                case rdoSaveAsType.olMSG: writeMSG(p_Path); break;
                case rdoSaveAsType.olVCard: writeVCard(p_Path); break;
                default: throw new NotSupportedException("SaveAs type " + saveAsType + " is not supported");
            }
        }

        #region Kind-specific parts (overridden by the other item kinds)

        /// <summary>The item's own fields as "Name: value" text lines (RFC 822 body, vCard note).</summary>
        internal virtual void appendDetails(StringBuilder p_sbText)
        {
        }

        internal virtual MsgKit.Email createMsg(MsgKit.Sender p_Sender)
        {
            return new MsgKit.Email(p_Sender, Subject ?? "", !Sent, false, false);
        }

        internal virtual void fillMsg(MsgKit.Email p_Msg)
        {
        }

        internal virtual void writeVCard(string p_Path)
        {
            throw new NotSupportedException("Only contacts and distribution lists are saved as vCard");
        }

        #endregion

        #region RFC 822

        private void writeRFC822(string p_Path)
        {
            MimeMessage message = new MimeMessage();
            if (!string.IsNullOrEmpty(SenderName) || !string.IsNullOrEmpty(SenderEmailAddress))
                message.From.Add(new MailboxAddress(SenderName ?? "", SenderEmailAddress ?? ""));
            foreach (RDORecipient recipient in m_Recipients)
            {
                MailboxAddress address = new MailboxAddress(recipient.Name ?? "", recipient.Address ?? "");
                if (recipient.Type == 2)
                    message.Cc.Add(address);
                else if (recipient.Type == 3)
                    message.Bcc.Add(address);
                else
                    message.To.Add(address);
            }
            message.Subject = Subject ?? "";
            DateTime date = SentOn != DateTime.MinValue ? SentOn : ReceivedTime;
            if (date != DateTime.MinValue)
                message.Date = new DateTimeOffset(date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date);
            else
                message.Headers.Remove(HeaderId.Date);
            if (!string.IsNullOrEmpty(Categories))
                message.Headers.Add("Keywords", Categories);

            BodyBuilder builder = new BodyBuilder();
            builder.TextBody = textWithDetails();
            if (!string.IsNullOrEmpty(HTMLBody))
                builder.HtmlBody = HTMLBody;
            int iAttachment = 0;
            foreach (RDOAttachment attachment in m_Attachments)
            {
                iAttachment++;
                builder.Attachments.Add(attachmentFileName(attachment, iAttachment), attachment.Data ?? new byte[0]);
            }
            message.Body = builder.ToMessageBody();
            message.WriteTo(p_Path);
        }

        /// <summary>The item's own fields, a blank line, then the body.</summary>
        internal string textWithDetails()
        {
            StringBuilder sbText = new StringBuilder();
            appendDetails(sbText);
            if (sbText.Length > 0 && !string.IsNullOrEmpty(Body))
                sbText.Append("\r\n");
            sbText.Append(Body ?? "");
            return sbText.ToString();
        }

        internal static void appendDetail(StringBuilder p_sbText, string p_Name, string p_Value)
        {
            if (!string.IsNullOrEmpty(p_Value))
                p_sbText.Append(p_Name).Append(": ").Append(p_Value).Append("\r\n");
        }

        internal static string formatDate(DateTime p_Date)
        {
            return p_Date == DateTime.MinValue ? null : p_Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static string attachmentFileName(RDOAttachment p_Attachment, int p_Index)
        {
            return string.IsNullOrEmpty(p_Attachment.FileName) ? "Attachment_" + p_Index : p_Attachment.FileName;
        }

        #endregion

        #region MSG

        private void writeMSG(string p_Path)
        {
            MemoryStream msgStream = new MemoryStream();
            string strMsgKitClass;
            // MsgKit's Dispose fails on a message that was never saved, so it is disposed only after
            // Save (a using block would hide the first exception behind that one).
            MsgKit.Email msg = createMsg(new MsgKit.Sender(SenderEmailAddress ?? "", SenderName ?? ""));
            foreach (RDORecipient recipient in m_Recipients)
            {
                if (recipient.Type == 2)
                    msg.Recipients.AddCc(recipient.Address ?? "", recipient.Name ?? "");
                else if (recipient.Type == 3)
                    msg.Recipients.AddBcc(recipient.Address ?? "", recipient.Name ?? "");
                else
                    msg.Recipients.AddTo(recipient.Address ?? "", recipient.Name ?? "");
            }
            msg.BodyText = Body ?? "";
            if (!string.IsNullOrEmpty(HTMLBody))
                msg.BodyHtml = HTMLBody;
            if (!string.IsNullOrEmpty(RTFBody))
            {
                msg.BodyRtf = RTFBody;
                msg.BodyRtfCompressed = true;
            }
            if (SentOn != DateTime.MinValue)
                msg.SentOn = SentOn;
            if (ReceivedTime != DateTime.MinValue)
                msg.ReceivedOn = ReceivedTime;
            int iAttachment = 0;
            foreach (RDOAttachment attachment in m_Attachments)
            {
                iAttachment++;
                msg.Attachments.Add(new MemoryStream(attachment.Data ?? new byte[0]), attachmentFileName(attachment, iAttachment));
            }
            if (!string.IsNullOrEmpty(Categories))
                msg.AddProperty(MsgKit.NamedPropertyTags.PidNameKeywords, splitCategories(Categories));
            fillMsg(msg);
            strMsgKitClass = msgKitClassOf(msg);
            // Contact, Appointment and Task hide Email.Save with "new": call the runtime type's.
            if (msg is MsgKit.Contact)
                ((MsgKit.Contact) msg).Save(msgStream);
            else if (msg is MsgKit.Appointment)
                ((MsgKit.Appointment) msg).Save(msgStream);
            else if (msg is MsgKit.Task)
                ((MsgKit.Task) msg).Save(msgStream);
            else
                msg.Save(msgStream);
            msg.Dispose();
            if (!string.IsNullOrEmpty(MessageClass) && !string.Equals(MessageClass, strMsgKitClass, StringComparison.OrdinalIgnoreCase))
                setMessageClass(msgStream, MessageClass);
            File.WriteAllBytes(p_Path, msgStream.ToArray());
        }

        private static string msgKitClassOf(MsgKit.Email p_Msg)
        {
            if (p_Msg is MsgKit.Contact) return "IPM.Contact";
            if (p_Msg is MsgKit.Appointment) return "IPM.Appointment";
            if (p_Msg is MsgKit.Task) return "IPM.Task";
            return "IPM.Note";
        }

        /// <summary>
        /// MsgKit only writes its own message classes (no IPM.StickyNote, IPM.Activity,
        /// IPM.DistList): rewrite PR_MESSAGE_CLASS_W (stream and size in the property stream).
        /// </summary>
        private static void setMessageClass(MemoryStream p_MsgStream, string p_MessageClass)
        {
            byte[] arrClass = Encoding.Unicode.GetBytes(p_MessageClass);
            p_MsgStream.Position = 0;
            using (OpenMcdf.RootStorage root = OpenMcdf.RootStorage.Open(p_MsgStream, OpenMcdf.StorageModeFlags.LeaveOpen))
            {
                using (OpenMcdf.CfbStream classStream = root.OpenStream("__substg1.0_001A001F"))
                {
                    classStream.SetLength(0);
                    classStream.Write(arrClass, 0, arrClass.Length);
                }
                using (OpenMcdf.CfbStream propStream = root.OpenStream("__properties_version1.0"))
                {
                    // Top-level header is 32 bytes, then 16-byte entries: tag, flags, value (size).
                    byte[] arrProps = new byte[propStream.Length];
                    propStream.Read(arrProps, 0, arrProps.Length);
                    for (int iOffset = 32; iOffset + 16 <= arrProps.Length; iOffset += 16)
                    {
                        if (BitConverter.ToUInt32(arrProps, iOffset) != 0x001A001F)
                            continue;
                        byte[] arrSize = BitConverter.GetBytes(arrClass.Length + 2);
                        propStream.Position = iOffset + 8;
                        propStream.Write(arrSize, 0, arrSize.Length);
                        break;
                    }
                }
                root.Flush(true);
            }
        }

        internal static string[] splitCategories(string p_Categories)
        {
            List<string> lstCategories = new List<string>();
            foreach (string strCategory in p_Categories.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (strCategory.Trim().Length > 0)
                    lstCategories.Add(strCategory.Trim());
            }
            return lstCategories.ToArray();
        }

        #endregion

        #region vCard 3.0

        /// <summary>Writes vCard lines (CRLF, folded at 75 characters) as UTF-8.</summary>
        internal static void writeVCardLines(string p_Path, List<string> p_lstLines)
        {
            StringBuilder sbCard = new StringBuilder();
            sbCard.Append("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            foreach (string strLine in p_lstLines)
            {
                // First line up to 75 characters, continuation lines a space and up to 74.
                string strRest = strLine;
                for (int iWidth = 75; ; iWidth = 74)
                {
                    int iTake = Math.Min(iWidth, strRest.Length);
                    if (iTake < strRest.Length && char.IsHighSurrogate(strRest[iTake - 1]))
                        iTake--;
                    sbCard.Append(iWidth == 75 ? "" : " ").Append(strRest, 0, iTake).Append("\r\n");
                    strRest = strRest.Substring(iTake);
                    if (strRest.Length == 0)
                        break;
                }
            }
            sbCard.Append("END:VCARD\r\n");
            File.WriteAllText(p_Path, sbCard.ToString(), new UTF8Encoding(false));
        }

        /// <summary>Escapes a vCard text value (backslash, comma, semicolon, line breaks).</summary>
        internal static string vCardText(string p_Value)
        {
            return (p_Value ?? "").Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;")
                .Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        internal static void addVCardCategories(List<string> p_lstLines, string p_Categories)
        {
            if (string.IsNullOrEmpty(p_Categories))
                return;
            List<string> lstEscaped = new List<string>();
            foreach (string strCategory in splitCategories(p_Categories))
                lstEscaped.Add(vCardText(strCategory));
            if (lstEscaped.Count > 0)
                p_lstLines.Add("CATEGORIES:" + string.Join(",", lstEscaped.ToArray()));
        }

        #endregion
    }

    public class RDORecipient
    {
        public string Name { get; set; }
        public string Address { get; set; }
        /// <summary>1 To, 2 Cc, 3 Bcc.</summary>
        public int Type { get; set; }
    }

    public class RDORecipients : IEnumerable
    {
        private readonly List<RDORecipient> m_lstRecipients = new List<RDORecipient>();

        public RDORecipient Add(string p_Name)
        {
            RDORecipient recipient = new RDORecipient();
            recipient.Name = p_Name;
            recipient.Type = 1;
            m_lstRecipients.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return m_lstRecipients.GetEnumerator();
        }
    }

    public class RDOAttachment
    {
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }

    public class RDOAttachments : IEnumerable
    {
        private readonly List<RDOAttachment> m_lstAttachments = new List<RDOAttachment>();

        /// <summary>
        /// Redemption's Attachments.Add takes a source to read, such as a file path or another
        /// item. This stub takes a file name and the bytes and reads no file. Null data is later
        /// written as an empty attachment, and an empty name as "Attachment_" plus its 1-based
        /// position.
        /// </summary>
        public RDOAttachment Add(string p_FileName, byte[] p_Data)
        {
            RDOAttachment attachment = new RDOAttachment();
            attachment.FileName = p_FileName;
            attachment.Data = p_Data;
            m_lstAttachments.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return m_lstAttachments.GetEnumerator();
        }
    }
}
