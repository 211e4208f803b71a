using System;
using System.Collections.Generic;
using System.Linq;

using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// A base class implementation of the IBCDObject interface.
    /// </summary>
    /// 
    public abstract class BCDObject : BCDEntity, IBCDObject
    {
        #region Public Members
        /// <summary>
        /// Constructs a BCDObject instance.
        /// </summary>
        /// 
        internal BCDObject() : base()
        {
            friendlyName = String.Empty;
            id = Guid.Empty;
            alias = String.Empty;
            datatype = 0;
            // The property list starts empty, so lookups on a fresh object return null and the
            // derived getters return empty strings.
            properties = new List<IBCDElement>();
        }

        /// <summary>
        /// Constructs a BCDObject instance.
        /// </summary>
        /// 
        /// <param name="bcdstore">The parent BCD store.</param>
        /// <param name="friendlyName">The plain text name for the BCD object.</param>
        /// <param name="id">The GUID that uniquely identifies the BCD object.</param>
        /// <param name="alias">The name used when BCD object is referenced in element values.</param>
        /// <param name="datatype">The datatype for the BCD object.</param>
        /// 
        internal BCDObject(IBCDStore bcdstore, string friendlyName, Guid id, string alias, uint datatype) : base(bcdstore)
        {
            this.friendlyName = friendlyName;
            this.id = id;
            this.alias = alias;
            this.datatype = datatype;
            properties = new List<IBCDElement>();
        }

        /// <summary>
        /// The plain text name for the BCD object.
        /// </summary>
        /// 
        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }
        
        /// <summary>
        /// The elements which define the properties for this BCD application.
        /// </summary>
        /// 
        public List<IBCDElement> Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// The GUID that uniquely identifies the BCD object.
        /// </summary>
        /// 
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }


        /// <summary>
        /// The name used when BCD object is referenced in element values.
        /// </summary>
        /// 
        public string Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        /// <summary>
        /// The datatype for the BCD object.
        /// </summary>
        /// 
        public uint Datatype
        {
            get { return datatype; }
            set { datatype = value; }
        }

        /// <summary>
        /// The type of object based on its datatype.
        /// </summary>
        /// 
        public BCDObjectType ObjectType
        {
            get
            {
                BCDObjectType objtype = BCDObjectType.None;

                // The top four bits of the datatype give the object class. For example 0x10100001
                // shifted right by 28 is 1, giving Application, and 0x30000000 gives 3, giving
                // Device. Any other value, including a datatype of zero, leaves None.
                switch ((datatype & 0xF0000000) >> 28)
                {
                    case 1:
                        objtype = BCDObjectType.Application;
                        break;

                    case 2:
                        objtype = BCDObjectType.Inherited;
                        break;

                    case 3:
                        objtype = BCDObjectType.Device;
                        break;
                }

                return (objtype);
            }
        }

        /// <summary>
        /// The description associated with the BCD object, used for application objects.
        /// </summary>
        /// 
        public string Description
        {
            get
            {
                try
                {
                    string description = String.Empty;
                    //
                    // See if the the elements associated with the object
                    // has a description.  If the object does not have a
                    // description associated with it, an empty string is
                    // returned.
                    //
                    IBCDElement element = PropertyForDatatype(0x12000004);
                    if (element != null)
                    {
                        IBCDStringElement strelement = element as IBCDStringElement;
                        if (strelement != null)
                        {
                            description = strelement.Value;
                        }
                    }

                    return (description);
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new UnexpectedExceptionCaughtException("Fetching the description for a BCD object.", ex);
                }
            }
        }

        /// <summary>
        /// Adds a new property element to the BCD object.
        /// </summary>
        /// 
        /// <param name="property">The property to add to the BCD object.</param>
        /// 
        public void AddProperty(IBCDElement property)
        {
            try
            {
                //
                // Only add the property if it is both valid and supported.
                //
                if (!IsPropertyAllowed(property))
                {
                    throw new TelriRoException("Failed to add a property to a BCD object - property element type not supported by this object");
                }

                // Each datatype may appear at most once. An existing element with the same
                // datatype is removed before the new one is added, so adding works as replace, and
                // the new element ends up at the end of the list.
                IBCDElement current = null;
                foreach (IBCDElement element in properties)
                {
                    if (element.Datatype == property.Datatype)
                    {
                        current = element;
                        break;
                    }
                }

                if (current != null)
                {
                    properties.Remove(current);
                }

                properties.Add(property);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to add a new property to a BCD store object.", ex);
            }
        }

        /// <summary>
        /// Removes a property element from the BCD object.
        /// </summary>
        /// 
        /// <param name="property">The property to remove from the BCD object.</param>
        /// 
        public void RemoveProperty(IBCDElement property)
        {
            try
            {
                // Matching is by List.Contains, so the element instance, or one equal under its
                // own Equals, must already be in the list; an element that only has the same
                // datatype is not enough.
                if (!properties.Contains(property))
                {
                    throw new TelriRoException("Failed to remove a property from a BCD store object - property not current set on object.");
                }

                properties.Remove(property);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to remove a property from a BCD store object.", ex);
            }
        }

        /// <summary>
        /// Determines if the BCD object references another BCD object by some type of reference.
        /// </summary>
        /// 
        /// <param name="obj">A BCD object to determine if this one has a reference to.</param>
        /// 
        /// <returns>True if the BCD object references the specified BCD object; false otherwise.</returns>
        /// 
        /// <exception cref="TelriRoException"/>
        /// 
        public bool RefersTo(IBCDObject obj)
        {
            try
            {
                //
                // Search all element values for references
                //
                bool found = false;

                found = found || RefersTo(obj, properties);

                //
                // If a type specific inherited list is available, search those too.
                //
                IBCDApplication app = this as IBCDApplication;
                IBCDDevice device = this as IBCDDevice;
                IBCDInherited inherited = this as IBCDInherited;

                // The casts are tried in order and only the first that matches is searched; an
                // object that is none of the three kinds searches its own elements only.
                if (app != null)
                {
                    found = found || RefersTo(obj, app.Inherits);
                }
                else if (device != null)
                {
                    found = found || RefersTo(obj, device.Inherits);
                }
                else if (inherited != null)
                {
                    found = found || RefersTo(obj, inherited.Inherits);
                }

                return (found);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Looking for BCD object references in another BCD object.", ex);
            }
        }

        /// <summary>
        /// Determines if the BCD object references another BCD object by some type of reference.
        /// </summary>
        /// 
        /// <param name="obj">A BCD object to determine if this one has a reference to.</param>
        /// <param name="inherits">The inherited element typed objects to search.</param>
        /// 
        /// <returns>True if the BCD object references the specified BCD object; false otherwise.</returns>
        /// 
        /// <exception cref="TelriRoException"/>
        /// 
        internal bool RefersTo(IBCDObject obj, List<IBCDInherited> inherits)
        {
            try
            {
                bool found = false;

                // Only the elements of each inherited group are searched, not that group's own
                // inherited list. Each entry is cast to IBCDObject before its Properties are read.
                foreach (IBCDInherited inherit in inherits)
                {
                    if (found)
                    {
                        break;
                    }

                    IBCDObject inhobj = inherit as IBCDObject;
                    found = found || RefersTo(obj, inhobj.Properties);
                }

                return (found);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Looking for BCD object references in another BCD object.", ex);
            }
        }

        /// <summary>
        /// Determines if the BCD object references another BCD object by some type of reference.
        /// </summary>
        /// 
        /// <param name="obj">A BCD object to determine if this one has a reference to.</param>
        /// <param name="properties">The properties to search.</param>
        /// 
        /// <returns>True if the BCD object references the specified BCD object; false otherwise.</returns>
        /// 
        /// <exception cref="TelriRoException"/>
        /// 
        internal bool RefersTo(IBCDObject obj, List<IBCDElement> properties)
        {
            try
            {
                bool found = false;

                foreach (IBCDElement element in properties)
                {
                    if (found)
                    {
                        break;
                    }

                    // Three element kinds can carry references: a device element, a single object
                    // element and an object list element. Any other element is skipped.
                    BCDDeviceElement delement = element as BCDDeviceElement;
                    BCDObjectElement oelement = element as BCDObjectElement;
                    BCDObjectListElement olelement = element as BCDObjectListElement;

                    if (delement != null)
                    {
                        //
                        // Will happen for deviceOptions, see if a reference the the
                        // BCD object exists within the device options.  If they do,
                        // then this object does indeed refer to the BCD object in
                        // the BCD store.
                        //
                        BCDDevice device = delement.Value as BCDDevice;
                        found = found || RefersTo(obj, device.Inherits);
                        found = found || RefersTo(obj, device.Properties);
                    }
                    else if (oelement != null)
                    {
                        //
                        // This will happen if the element value is a single
                        // BCDObject.  This is typically not the case for
                        // most objects in the BCD store.
                        //
                        BCDObject value = oelement.Value as BCDObject;

                        //
                        // See if the object currently being parsed and the 
                        // object currently being searched for have matching
                        // aliases or identifiers.
                        //
                        // Where possible, it is better to check the object
                        // types before the values are compared.  However,
                        // since a type cast is required in order to get
                        // values from the BCD object, there is no way
                        // to check the types first.
                        //
                        if ((!String.IsNullOrEmpty(value.Alias) && (value.Alias == obj.Alias)) || (value.Id == obj.Id))
                        {
                            found = true;
                        }
                        else
                        {
                            //
                            // See if the object currently being parsed has references
                            // to the BCD object being searched for.
                            //
                            found = value.RefersTo(obj);
                        }
                    }
                    else if (olelement != null)
                    {
                        // The list is walked until the first match; each non-matching value is
                        // searched recursively in turn.
                        IBCDObject[] values = olelement.Value;

                        foreach (IBCDObject value in values)
                        {
                            if (found)
                            {
                                break;
                            }

                            //
                            // See if the object currently being parsed and the 
                            // object currently being searched for have matching
                            // aliases or identifiers.
                            //
                            // Where possible, it is better to check the object
                            // types before the values are compared.  However,
                            // since a type cast is required in order to get
                            // values from the BCD object, there is no way
                            // to check the types first.
                            //
                            if ((!String.IsNullOrEmpty(value.Alias) && (value.Alias == obj.Alias)) || (value.Id == obj.Id))
                            {
                                found = true;
                            }
                            else
                            {
                                //
                                // See if the object currently being parsed has references
                                // to the BCD object being searched for.
                                //
                                BCDObject intern = value as BCDObject;
                                // Assignment rather than || is safe here because the loop breaks
                                // as soon as found is set.
                                found = intern.RefersTo(obj);
                            }
                        }
                    }
                }

                return (found);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Looking for BCD object references in another BCD object.", ex);
            }
        }
        #endregion

        #region Internal Members
        /// <summary>
        /// Determines if a BCD element is supported as a property for the object.
        /// </summary>
        /// 
        /// <param name="property">The BCD element to validate.</param>
        /// 
        /// <returns>True if the BCD element is supported; false otherwise.</returns>
        /// 
        /// <exception cref="TelriRoException"/>
        /// 
        internal abstract bool IsPropertyAllowed(IBCDElement property);

        /// <summary>
        /// Finds the BCD element property for a BCD element datatype.
        /// </summary>
        /// 
        /// <param name="datatype">The datatype of the element to look for.</param>
        /// 
        /// <returns>The BCD element for the specified datatype if it is found; null otherwise.</returns>
        /// 
        /// <exception cref="TelriRoException"/>
        /// 
        internal IBCDElement PropertyForDatatype(uint datatype)
        {
            IBCDElement retval = null;

            try
            {
                // Returns the first element with this datatype. AddProperty keeps datatypes
                // unique, so this is the only match unless the list was edited directly through
                // Properties.
                foreach (IBCDElement element in Properties)
                {
                    if (element.Datatype == datatype)
                    {
                        retval = element;
                        break;
                    }
                }

                return (retval);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Fetching BCD store object property for datatype.", ex);
            }
        }
        #endregion

        #region Private Members
        private string friendlyName;
        private Guid id;
        private string alias;
        private uint datatype;
        private List<IBCDElement> properties;
        #endregion
    }
}
