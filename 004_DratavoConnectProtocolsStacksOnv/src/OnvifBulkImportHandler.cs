/*
 * Reads the ONVIF-specific part of one bulk import CSV row into OnvifSettings, on top of the row
 * handling in BaseBulkImportHandler. Only the useHttps column is read here, and the return value
 * of ConfigureSettings says whether the row is kept.
 */
using System;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Extensions.Configuration;
using System.Reflection;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	public class OnvifBulkImportHandler : BaseBulkImportHandler<OnvifSettings>
	{
		private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

		protected override string[] Headers { get; } =
		{
			"address",
			"username",
			"password",
			"useHttps"
		};

		protected override bool ConfigureSettings(CsvReader reader, OnvifSettings settings)
		{
			try
			{
				// With a header row the column is looked up by name, otherwise by position. Index
				// 3 is the fourth column, the same one as Headers[3], so the order of Headers must
				// stay as listed.
				settings.UseHttps = FileHasHeader ? reader.GetField<bool>(Headers[3]) : reader.GetField<bool>(3);
				return true;
			}
			catch (CsvHelper.MissingFieldException)
			{
				// caused my missing fields, not a problem, we can work with
				// what we have in the config file as a default
				return true;
			}
			catch (Exception ex)
			{
				Log.Warn("Exception when reading bulk import entry, so this row will be skipped", ex);

				return false;
			}
		}
	}
}
