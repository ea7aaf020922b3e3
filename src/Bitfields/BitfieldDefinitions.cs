using System;
using System.Reflection;
using System.Text;

namespace Gdl90.Bitfields
{
    /// <summary>
    /// Marks a struct or class whose properties carry BitFieldInfoAttribute.
    /// </summary>
    public interface IBitField
    {
    }

    /// <summary>
    /// Defines an attribute for a bitfield struct which specifies the total
    /// number of bits this bitfield contains.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BitFieldNumberOfBitsAttribute : System.Attribute
    {
        /// <param name="bitCount">
        /// bitCount: The number of bits in the bitfield. Every bit is mapped to one of the bitfield properties. 
        /// The value has to be in range [1,64]. This number corresponds to the size of the underlying integer type.
        /// </param>
        public BitFieldNumberOfBitsAttribute(byte bitCount)
        {
            if (bitCount < 1 || bitCount > 64)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "The number of bits must be between 1 and 64.");
            }

            this.BitCount = bitCount;
        }

        public byte BitCount { get; private set; }

    }

    /// <summary>
    /// Defines an attribute for a bitfield property which specifies the offset and length to map the property onto the bitfield.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class BitFieldInfoAttribute : System.Attribute
    {
        /// <param name="offset">The bit-offset for this property.</param>
        /// <param name="length">The number of bits for this property.</param>
        public BitFieldInfoAttribute(byte offset, byte length)
        {
            this.Offset = offset;
            this.Length = length;
        }

        /// <summary>
        /// The offset for this property
        /// </summary>
        public byte Offset { get; private set; }
        /// <summary>
        /// The number of bits for this property
        /// </summary>
        public byte Length { get; private set; }
    }

    /// <summary>
    /// Defines functions which are accessible from any bitfield struct or class
    /// </summary>
    public static class BitFieldExtensions
    {
        /// <summary>
        /// Converts this bitfield into an unsigned integer. Depending on the size (=bit count specified
        /// by BitFieldNumberOfBitsAttribute) and the properties this method may fail or return wrong values.
        /// </summary>
        public static uint ToUInt32(this IBitField obj)
        {
            uint result = 0;

            // loop through all properties of the bitfield struct
            foreach (PropertyInfo prop in obj.GetType().GetProperties())
            {
                // get for each field/property the bitfield attribute
                BitFieldInfoAttribute bitFieldAttrib = prop.GetCustomAttribute(typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;

                if (bitFieldAttrib != null)
                {
                    // make a bit mask out of the length
                    uint bitMask = 0;
                    for (uint i = 0; i < bitFieldAttrib.Length; i++)
                    {
                        bitMask |= (uint)(0x1 << ((int)i));
                    }

                    // get the value of the current property
                    uint propertyValue = Convert.ToUInt32(prop.GetValue(obj));

                    // append the current property (bitmasked, and correctly shifted) to the final value
                    result |= (uint)((propertyValue & bitMask) << bitFieldAttrib.Offset);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a bitstring of this bitfield. NOTE: This function uses the BitFieldNumberOfBitsAttribute to determine the size
        /// of this bitfield.
        /// </summary>
        public static string ToBinaryString(this IBitField obj)
        {
            BitFieldNumberOfBitsAttribute bfInfo = obj.GetType().GetCustomAttribute(typeof(BitFieldNumberOfBitsAttribute)) as BitFieldNumberOfBitsAttribute;

            if (bfInfo == null)
            {
                throw new Exception(String.Format("The attribute 'BitFieldNumberOfBitsAttribute' has to be added to the struct '{0}'.", obj.GetType().Name));
            }

            StringBuilder sb = new StringBuilder(bfInfo.BitCount);

            var value = ToUInt32(obj);

            for (int i = bfInfo.BitCount - 1; i >= 0; i--)
            {
                sb.Append((value & ((ulong)0x1 << i)) > 0 ? "1" : "0");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates a bitfield from a 64-bit value
        /// </summary>
        /// <typeparam name="T">The bitfield's class/type</typeparam>
        /// <param name="value">The unsigned 64-bit integer value</param>
        /// <returns>Returns an instance of the bitfield type</returns>
        /// <example>
        /// ulong value = 128;
        /// MyBitField bitFieldInstance = BitFieldExtensions.CreateBitField<MyBitField>(value);    
        /// </example>
        public static T CreateBitField<T>(ulong value) where T : struct
        {
            Object result = new T();

            // loop through all properties of the bitfield struct
            foreach (PropertyInfo prop in result.GetType().GetProperties())
            {
                // get for each field/property the bitfield attribute
                BitFieldInfoAttribute bitFieldAttrib = prop.GetCustomAttribute(typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;

                if (bitFieldAttrib != null)
                {
                    // create a bitmask for the current value
                    ulong bitMask = (ulong)Math.Pow(2, bitFieldAttrib.Length) - 1;

                    // get the correctly masked and shifted value for the current property
                    ulong maskedValue = (value >> bitFieldAttrib.Offset) & bitMask;
                    Object propertyValue = prop.PropertyType.IsEnum ? Enum.ToObject(prop.PropertyType, maskedValue) : Convert.ChangeType(maskedValue, prop.PropertyType);

                    // transfer the determined value to the current property
                    prop.SetValue(result, propertyValue);
                }
            }

            return (T)result;
        }
    }
}
