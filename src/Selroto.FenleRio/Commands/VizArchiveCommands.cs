using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.FenleRio.Client.Parsers;

namespace Selroto.FenleRio.Commands {
	public static class VizArchiveCommands {
		public static string GetIsImportableCommand(string vizArchiveFilePath) {
			if (string.IsNullOrEmpty(vizArchiveFilePath)) {
				throw new ArgumentException("File path null or empty", "vizArchiveFilePath");
			}
			// A path with spaces is quoted, as in the import command, so the engine reads it as one argument.
			return "MAIN IS_IMPORTABLE " + (vizArchiveFilePath.Contains(" ") ? "\"" + vizArchiveFilePath + "\"" : vizArchiveFilePath);
		}

		public static string GetImportCommand(string vizArchiveFilePath, IEnumerable<string> objects) {
			// The path is quoted because it may contain spaces; the object names are joined with single
			// spaces, and a name with spaces is quoted so the engine reads it as one argument.
			return "ARCHIVE IMPORT_FORCE \"" + vizArchiveFilePath + "\" " + string.Join(" ", objects.Select(o => o.Contains(" ") ? "\"" + o + "\"" : o));
		}

		/// <summary>
		/// Parses the response for isImportableResponse
		/// </summary>
		/// <param name="isImportableResponse">Example: C:/Users/Public/Documents/Viz Artist/Scenes/SceneA.viz_data{Style projects {SceneA}} C:/Users/Public/Documents/Viz Artist/Projects/ProjectB.viz_data{Base projects {ProjectB}} BASE_FONT{Anton} BASE_FONT{Arial} BASEFONT{ ... }</param>
		/// <returns>Returns a string array with only Viz objects.</returns>
		public static IEnumerable<string> ParseIsImportableResponse(string isImportableResponse) {
			// The objects sit in the inner braces ("{Style projects {SceneA}}" gives "SceneA"), several
			// split by spaces as the import command joins them; descriptions stay outside them, and
			// font entries have no inner braces, so only Viz objects are returned.
			return BracketParser.GetTokens(isImportableResponse, '{', '}', true, 1)
				.SelectMany(match => match.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
