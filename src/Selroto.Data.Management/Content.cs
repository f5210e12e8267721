/*
 * Loads SQL script text from a file or a string and strips its comments before wrapping it. Both
 * ReadContent overloads run the same comment eraser and keep the cleaned text; only the file-based
 * overload remembers its source file.
 */
using System.IO;
using System.Text.RegularExpressions;
using System;

namespace Selroto.Data.Management
{
   public class Content
   {
      private readonly FileInfo fileInfo;
      private readonly string text;

      internal Content(string text, FileInfo fileInfo)
      {
         this.text = text;
         this.fileInfo = fileInfo;
      }

      internal Content(string text)
      {
         this.text = text;
         this.fileInfo = null;
      }

      public string FileInfo
      {
         // Content built from a string has no file, so a fixed text is returned instead of a path.
         get { return this.fileInfo != null ? fileInfo.ToString() : "String generated file info"; }
      }

      public string Text
      {
         get { return text; }
      }

      public static Content ReadContent(FileInfo inputFile)
      {
         var scriptString = inputFile.OpenText().ReadToEnd();
         var isCommentsErasingSuccess = EraseComments(ref scriptString);
         if (!isCommentsErasingSuccess)
         {
            throw new InvalidOperationException("Erasing comments in sql file failed");
         }
         return new Content(scriptString, inputFile);
      }

      public static Content ReadContent(string inputString)
      {
         var isCommentsErasingSuccess = EraseComments(ref inputString);
         if (!isCommentsErasingSuccess)
         {
            throw new InvalidOperationException("Erasing comments in sql file failed");
         }
         return new Content(inputString);
      }

      private static bool EraseComments(ref string comments)
      {
         // Singleline lets a block comment span lines, and each lazy group stops at the first
         // closing marker or line end. A # comment becomes a line break. A block comment or a --
         // comment is removed outright, so a -- comment takes its line break with it and the next
         // line joins the text before it. A -- or # comment on a last line with no line break does
         // not match and stays.
         var newString = Regex.Replace(
            comments,
            @"/\*(.*?)\*/|\-\-(.*?)\r?\n|\#(.*?)\r?\n",
            me =>
            {
               if (me.Value.StartsWith("/*") || me.Value.StartsWith("#") || me.Value.StartsWith("--"))
               {
                  return me.Value.StartsWith("#") ? Environment.NewLine : string.Empty;
               }
               return me.Value;
            }, RegexOptions.Singleline);

         comments = newString;
         return true;
      }
   }
}
