using System.Text;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

public class RuleEvalContext
{
	public ResultActionAccumulator resultActionAccumulator;
	public ICacheManager cacheManager;

    internal StringBuilder sbNote;
	/// <summary>
	/// Checked before appending, so the note can exceed this length by one full note before "..."
	/// is added.
	/// </summary>
	private const int MAX_NOTE_SIZE = 250;
	private bool noteIsMaxed = false;

    public RuleFilters ruleFilters;

	/// <summary>
	/// Set when an expression could not be evaluated; the rule then stops for all devices.
	/// </summary>
	public bool errorOccurred;

	public RuleEvalContext(ICacheManager cacheManager, RuleFilters ruleFilters)
	{
		resultActionAccumulator = new ResultActionAccumulator();
        sbNote = new StringBuilder();
        this.cacheManager = cacheManager;
        this.ruleFilters = ruleFilters;
    }

	/// <summary>
	/// A notation for purposes of troubleshooting and UI
	/// This is not for serious error messages. There is an altogether separate error framework for that
	/// </summary>
	/// <param name="note"></param>
	internal void AppendNote(string note)
	{
		if(noteIsMaxed)
			return;

		// Once over the limit, "..." is written once and every later note is dropped.
		if (sbNote.Length > MAX_NOTE_SIZE)
		{
			sbNote.Append($"...");
			noteIsMaxed = true;

			return;
		}

		// Each note gets a trailing space as a separator.
		sbNote.Append($"{note} ");
	}

	internal string GetNote()
	{
		return sbNote.ToString();
	}

	/// <summary>
	/// Copies the accumulated actions and the note into the result. Both reflect everything
	/// gathered so far in this context.
	/// </summary>
	public void ConsolidateActions(RuleEvalResult ruleEvalResult)
	{
		ruleEvalResult.actions = resultActionAccumulator.GetList();
		ruleEvalResult.note = sbNote.ToString();
	}
}
