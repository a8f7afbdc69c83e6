/*
 * Declares a void callback taking a database context and integer device ids.
 */
using System.Collections.Generic;

using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services;

public delegate void DeviceEnrolledHandler(ApplicationDbContext context, IEnumerable<int> devices);
