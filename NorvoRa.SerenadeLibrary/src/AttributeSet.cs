/*
 * Holds an integer ID paired with a raw byte array of attributes, with public properties to read
 * and replace both.
 */
using System;

namespace NorvoRa.SerenadeLibrary
{
    [Serializable()]
    public class AttributeSet
    {
        private int iID;
        byte[] bAttributes;


        #region Constructors
        /// <summary>
        /// Leaves ID at 0 and Attributes null until set.
        /// </summary>
        public AttributeSet()
        {
        }

        public AttributeSet(int id, byte[] attributes)
        {
            iID = id;
            // Keeps the caller's array reference, so later changes to that array show through
            // Attributes.
            bAttributes = attributes;
        }
        #endregion Constructors



        #region Properties
        public int ID
        {
            get
            {
                return iID;
            }

            set
            {
                iID = value;
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public byte[] Attributes
        {
            get
            {
                return bAttributes;
            }

            set
            {
                bAttributes = value;
            }
        }

        #endregion Properties

    }
}
