/*
 * Groups the four attribute sets that describe a directory; each is required, and none can be
 * replaced after construction.
 */
using System;

namespace Dratavo.Connect.Directories.Schema;

public class Schema
{
    /// <summary>
    /// ctor
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public Schema(
        GeneralAttributes generalAttributes,
        RootDseAttributes rootDseAttributes,
        UserAttributes userAttributes,
        GroupAttributes groupAttributes
    )
    {
        // Checked in parameter order, so when several are null the exception names the first; the
        // contents of each part are not validated here.
        this.GeneralAttributes = generalAttributes ?? throw new ArgumentNullException(nameof(generalAttributes));
        this.RootDseAttributes = rootDseAttributes ?? throw new ArgumentNullException(nameof(rootDseAttributes));
        this.UserAttributes = userAttributes ?? throw new ArgumentNullException(nameof(userAttributes));
        this.GroupAttributes = groupAttributes ?? throw new ArgumentNullException(nameof(groupAttributes));
    }

    public GeneralAttributes GeneralAttributes { get; }

    public RootDseAttributes RootDseAttributes { get; }

    public UserAttributes UserAttributes { get; }

    public GroupAttributes GroupAttributes { get; }
}
