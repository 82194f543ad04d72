// Stand-in for the maker's framework: caption request of a view (namespace of the views framework; kept here from the
// generated skeleton of this folder, see the report).
using System;
using System.Collections.Generic;

namespace Allalio.Bf.Client.Mvc
{
	/// <summary>Raised by views to build their caption; handlers set captions and suffixes.</summary>
	public class GetCaptionEventArgs : EventArgs
	{
		public GetCaptionEventArgs(string viewCaption, string templateCaption)
		{
			ViewCaption = viewCaption;
			TemplateCaption = templateCaption;
			ViewCaptionSufixes = new SortedDictionary<int, string>();
			TemplateCaptionSufixes = new SortedDictionary<int, string>();
		}

		public string ViewCaption { get; set; }
		public string TemplateCaption { get; set; }
		public bool HandledViewCaption { get; set; }
		public bool HandledTemplateCaption { get; set; }
		/// <summary>Texts appended to the view caption, in key order.</summary>
		public SortedDictionary<int, string> ViewCaptionSufixes { get; private set; }
		public SortedDictionary<int, string> TemplateCaptionSufixes { get; private set; }
	}
}
