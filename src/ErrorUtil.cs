/*
 * Holds two error-code enums whose members carry Description attributes with readable messages,
 * and a helper that turns an enum value into that message. GetEnumDescription uses reflection to
 * find the field named by the value's ToString, returns the text of its first
 * DescriptionAttribute, and falls back to the value's name when the field has none.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace MyShares___C_
{
    class ErrorUtil
    {
        public static String GetEnumDescription(Enum value)
        {
            try
            {
                // For a number cast to the enum that matches no member, ToString yields digits,
                // GetField returns null, the chained call throws, and the catch returns the fixed
                // text.
                DescriptionAttribute[] attributes = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                // GetCustomAttributes with a type argument returns an array of that attribute
                // type, so the cast succeeds. An empty array means the member has no description.
                if (attributes != null && attributes.Any())
                {
                    return attributes.First().Description;
                }

                return value.ToString();
            }
            catch {
                return "Description for this error code is missing";
            }
        }

        /// <summary>
        /// Codes for the program's own failures. Zero means success here too, with the same message
        /// as in ErrorCodes.
        /// </summary>
        public enum MySharesErrorCodes
        {
            [Description("Success.")]
            ERROR_SUCCESS = 0x0,
            [Description("There are no saved credentials for MyShares.")]
            ERROR_CREDENTIALS_MISSING = 1
        }

        /// <summary>
        /// The values are Windows system error numbers, for example 5 for access denied and 0x52E
        /// (1326) for a logon failure. A returned integer can therefore be cast to this enum and
        /// passed to GetEnumDescription, and numbers not listed here get the catch text.
        /// </summary>
        public enum ErrorCodes
        {
            [Description("Success.")]
            ERROR_SUCCESS = 0x0,
            /// <summary>
            /// Members are not in numeric order. Lookup goes by member name, so their order has no
            /// effect.
            /// </summary>
            [Description("Access is denied.")]
            ERROR_ACCESS_DENIED = 0x0005,
            [Description("The local device name is already in use.")]
            ERROR_ALREADY_ASSIGNED = 0x0055,
            [Description("The local device name is not compatible with the network resource.")]
            ERROR_BAD_DEV_TYPE = 0x0042,
            [Description("The local device name is invalid.")]
            ERROR_BAD_DEVICE = 0x04B0,
            [Description("The network name cannot be found.")]
            ERROR_BAD_NET_NAME = 0x0043,
            [Description("The user profile is in an incorrect format.")]
            ERROR_BAD_PROFILE = 0x04B6,
            [Description("The specified network provider name is not valid.")]
            ERROR_BAD_PROVIDER = 0x04B4,
            [Description("The specified user name is not valid.")]
            ERROR_BAD_USERNAME = 0x089A,
            [Description("The referenced account is currently locked out and may not be logged on to.")]
            ERROR_ACCOUNT_LOCKED_OUT = 0x0775,
            [Description("The router or provider is busy, possibly initializing. The caller should retry.")]
            ERROR_BUSY = 0x00AA,
            [Description("The attempt to make the connection was canceled by the user through a dialog box from one of the network resource providers, or by a called resource.")]
            ERROR_CANCELLED = 0x04C7,
            [Description("The system is unable to open the user profile to process persistent connections")]
            ERROR_CANNOT_OPEN_PROFILE = 0x04B5,
            [Description("The local device name has a remembered connection to another network resource.")]
            ERROR_DEVICE_ALREADY_REMEMBERED = 0x04B2,
            [Description("A network-specific error occurred.")]
            ERROR_EXTENDED_ERROR = 0x04B8,
            [Description("An attempt was made to access an invalid address.")]
            ERROR_INVALID_ADDRESS = 0x01E7,
            [Description("A parameter is incorrect.")]
            ERROR_INVALID_PARAMETER = 0x0057,
            [Description("The specified password is invalid.")]
            ERROR_INVALID_PASSWORD = 0x0056,
            [Description("A logon failure because of an unknown user name or a bad password.")]
            ERROR_LOGON_FAILURE = 0x052E,
            [Description("No network provider accepted the given network path.")]
            ERROR_NO_NET_OR_BAD_PATH = 0x04B3,
            [Description("The network is unavailable.")]
            ERROR_NO_NETWORK = 0x04C6,
        }

    }
}
