/*
 * Guard helpers that throw on bad arguments and return the checked value, so they can be used
 * inline.
 */
using System;
using System.IO;

namespace Dratavo.CloudLink.Common
{
    public static class Validate
    {
        public static T NotNull<T>(T value, string message)
        {
            if (value is null)
            {
                // The message argument becomes the exception's ParamName, since this constructor
                // takes a parameter name.
                throw new ArgumentNullException(message);
            }
            return value;
        }

        public static string NotNullOrWhiteSpace(string value, string message)
        {
            NotNull(value, message);

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(message);
            }
            return value;
        }

        public static string FilePathExists(string filePath, string message)
        {
            NotNullOrWhiteSpace(filePath, message);            
            if (!File.Exists(filePath))
            {
                // For message "configPath" the exception text is "'configPath' filePath". Null or
                // blank paths have already failed in NotNullOrWhiteSpace.
                throw new FileNotFoundException("'" + message + "' filePath");
            }

            return filePath;
        }
    }
}
