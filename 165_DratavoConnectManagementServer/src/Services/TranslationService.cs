using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

using Serilog;

using Dratavo.Connect.SemanticEngine.Inclusions;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Translation Service implementation class
/// </summary>
public class TranslationService : ITranslationService
{
    #region Fields

    private static readonly ILogger Log = Serilog.Log.ForContext ( MethodBase.GetCurrentMethod ( ).DeclaringType! );

    /// <summary>
    /// Dictionary of Texts that needs to be translated.
    /// Populated from the localization XML files of the current culture
    /// </summary>
    private readonly Dictionary<string, string> devicePropertyDictionary;

    private readonly IXmlIncludeResolver xmlIncludeResolver;


    #endregion

    #region Constructor

    public TranslationService ( )
    {
        xmlIncludeResolver = new XmlIncludeResolver ( );
        devicePropertyDictionary = new Dictionary<string, string> ( );
    }

    #endregion

    #region Methods

    /// <summary>
    /// Loads Translation XMLs
    /// </summary>
    /// <param name="cultureName">Current culture of the system</param>
    /// <param name="xmlDirectory">Directory containing the localization XMLs</param>
    public bool ReadTranslationXML ( string cultureName, string xmlDirectory )
    {
        if ( !Directory.Exists ( xmlDirectory ) )
        {
            Log.Error ( "Translation directory {XmlDirectory} does not exist (current directory {GetCurrentDirectory})", xmlDirectory, Directory.GetCurrentDirectory ( ) );

            return false;
        }

        // Matches any file whose name ends with the culture name, so several files per culture all
        // feed one dictionary.
        string [ ] filePaths = Directory.GetFiles ( xmlDirectory, "*" + cultureName + ".xml" );

        //If no file is found for the culture, fall back to the Default Language  -->  en-US
        if ( filePaths.Length == 0 )
        {
            Log.Error ( "Translation files not present for the locale {CultureName}. Default locale {DefaultCultureName} will be used", cultureName, "en-US" );

            filePaths = Directory.GetFiles ( xmlDirectory, "*" + "en-US" + ".xml" );

            if ( filePaths.Length == 0 )
            {
                Log.Error ( "Default translation files not present" );

                return false;
            }
        }

        // Stops at the first failing file, leaving entries from earlier files in the dictionary
        // while reporting failure.
        foreach ( string file in filePaths )
        {
            if ( !ReadTranslationForEachFile ( file ) )
            {
                return false;
            }
        }

        Log.Information ( "Translation Dictionary created successfully" );

        return true;
    }

    /// <summary>
    /// Loads the Translation XML for a particular file, adding to the dictionary.
    /// </summary>
    /// <param name="file">Udpates the dictionary with translations.</param>
    private bool ReadTranslationForEachFile ( string file )
    {
        if ( !xmlIncludeResolver.TryResolveXmlFile ( file, out XmlDocument xmlFile ) )
        {
            Log.Error ( "Failed to resolve xmlIncludes" );

            return false;
        }

        // Matches every element named "string" at any depth in the resolved document, including
        // content pulled in through includes.
        XmlNodeList xmlNodeList = xmlFile.GetElementsByTagName ( "string" );

        if ( xmlNodeList.Count == 0 )
        {
            Log.Error ( "No translation texts present in the file {File}", file );

            return false;
        }

        foreach ( XmlNode xn in xmlNodeList )
        {
            XmlAttributeCollection? attrCollection = xn.Attributes;

            if ( attrCollection is not null )
            {
                // Add throws on a duplicate name, whether within one file or across files, and on
                // a repeated call to ReadTranslationXML. A missing name or value attribute throws
                // rather than returning false.
                devicePropertyDictionary.Add ( attrCollection [ "name" ].Value, attrCollection [ "value" ].Value );
            }

            else
            {
                Log.Error ( "Attribute list is empty for the tag string" );

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Gets the translated value based on the Key(Name attribute of a text element) specified
    /// </summary>
    /// <param name="key">Used as an index for the dictionary</param>
    /// <param name="value">The value mapped to the specific Key</param>
    /// <param name="dynamicValues">Used to replace dynamic values in the string</param>
    /// <returns>A flag checking if the key exists in the dictionary</returns>
    public bool TryGetTranslatedValue ( string key, out string value, List<string>? dynamicValues = null )
    {
        // On a miss, value is null despite the non-null out parameter.
        bool searchResult = devicePropertyDictionary.TryGetValue ( key, out value! );

        // Placeholders are filled only when at least one dynamic value is given; otherwise "%n"
        // stays in the text.
        if ( searchResult && dynamicValues is not null && dynamicValues.Any ( ) )
        {
            int replaceIndex = 1;

            // Each pass replaces only the first "%n", so values are used in order, e.g. "%n of %n"
            // with ["3","5"] gives "3 of 5". More placeholders than values throws
            // ArgumentOutOfRangeException; a value that itself contains "%n" is replaced again on
            // the next pass.
            while ( value.Contains ( "%n" ) )
            {
                // The timeout bounds each match; a timeout throws RegexMatchTimeoutException.
                Regex regexText = new ( Regex.Escape ( "%n" ), RegexOptions.None, TimeSpan.FromMilliseconds ( MSParameterInfo.RegexMatchTimeoutInMs ) );

                value = regexText.Replace ( value, dynamicValues [ replaceIndex - 1 ], 1 );
                replaceIndex++;
            }
        }

        return searchResult;
    }
    #endregion
}
