/*
 * Describes one survey page: its sort order, page rules and questions, each optional.
 */
using System.Collections.Generic;
using JalbeLia.Data.API;

namespace JalbeLia.Data.Model;

public class Page
{
	public int Sortorder { get; set; }
	public List<MultipleSwitchPageRule>? MultipleSwitchPageRules { get; set; }
	public List<Question>? Questions { get; set; }
}
