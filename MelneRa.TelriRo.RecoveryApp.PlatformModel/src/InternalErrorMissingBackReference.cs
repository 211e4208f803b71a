using System;
using System.Linq;

using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Exception triggered when a class X has an object reference to an object of class Y,
    /// but when trying to find the reference back to X from Y, it's not found.
    /// </summary>
    public class InternalErrorMissingBackReference : TelriRoException
    {
        private readonly String referrerTypeName;
        private readonly String referenceTypeName;

        /// <summary>
        /// Holds the type names of both sides of a one-way link, so the handler can tell which
        /// reference is missing its back reference.
        /// </summary>
        public InternalErrorMissingBackReference(String referrerTypeName, String referenceTypeName) :
            base("Internal error - object instance missing back reference.")
        {
            this.referrerTypeName = referrerTypeName;
            this.referenceTypeName = referenceTypeName;
        }


        public String ReferrerTypeName
        {
            get
            {
                return referrerTypeName;
            }
        }

        public String ReferenceTypeName
        {
            get
            {
                return referenceTypeName;
            }
        }
    }
}
