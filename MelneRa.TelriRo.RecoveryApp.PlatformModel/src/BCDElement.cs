/*
 * Abstract base shared by the typed element classes, keeping the store link through BCDEntity, a
 * 32-bit datatype and a friendly name. It derives the element's class and format from separate bit
 * fields of that datatype. Subclasses add the value itself and implement Clone.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public abstract class BCDElement : BCDEntity, IBCDElement
    {
        //
        // Datatype
        //
        private uint datatype;

        private string friendlyName = null;

        /// <summary>
        /// Each shown subclass returns a new element of its own type, passing the same store,
        /// datatype and friendly name into the copy.
        /// </summary>
        public abstract IBCDElement Clone();

        /// <summary>
        /// With datatype 0, both Class and Format come out as None.
        /// </summary>
        internal BCDElement()
        {
            this.datatype = 0;
            this.friendlyName = string.Empty;
        }

        internal BCDElement(
            IBCDStore bcdstore,
            uint datatype,
            string friendlyName)
            : base(bcdstore)
        {
            this.datatype = datatype;
            this.friendlyName = friendlyName;
        }

        public string FriendlyName
        {
            get { return this.friendlyName; }
            set { this.friendlyName = value; }
        }

        public uint Datatype
        {
            get { return this.datatype; }
            set { this.datatype = value; }
        }

        public BCDElementClass Class
        {
            get
            {
                BCDElementClass elementClass = BCDElementClass.None;
                // The top four bits select the class. For example, datatype 0x21000001 masks to
                // 0x20000000 and yields Application. Any value not listed, including 0 or
                // 0x40000000, stays None.
                uint @class = this.datatype & 0xF0000000;

                switch (@class)
                {
                    case 0x10000000:
                        elementClass = BCDElementClass.Library;
                        break;
                    case 0x20000000:
                        elementClass = BCDElementClass.Application;
                        break;
                    case 0x30000000:
                        elementClass = BCDElementClass.Device;
                        break;
                    case 0x50000000:
                        elementClass = BCDElementClass.OEM;
                        break;
                }

                return elementClass;
            }
        }

        public BCDElementFormat Format
        {
            get
            {
                BCDElementFormat format = BCDElementFormat.None;
                // The next four bits select the format. Datatype 0x21000001 masks to 0x01000000
                // and yields Device, while a masked value of 0 or anything from 0x08000000 upward
                // falls through to None.
                uint datatypeFormat = this.datatype & 0x0F000000;

                switch (datatypeFormat)
                {
                    case 0x01000000:
                        format = BCDElementFormat.Device;
                        break;
                    case 0x02000000:
                        format = BCDElementFormat.String;
                        break;
                    case 0x03000000:
                        format = BCDElementFormat.Object;
                        break;
                    case 0x04000000:
                        format = BCDElementFormat.ObjectList;
                        break;
                    case 0x05000000:
                        format = BCDElementFormat.Integer;
                        break;
                    case 0x06000000:
                        format = BCDElementFormat.Boolean;
                        break;
                    case 0x07000000:
                        format = BCDElementFormat.IntegerList;
                        break;
                }

                return format;
            }
        }
    }
}
