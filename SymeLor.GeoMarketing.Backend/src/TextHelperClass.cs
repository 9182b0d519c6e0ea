/*
 * Fills bracketed auto-text placeholders with the current date and time, project and layout
 * metadata, and page and section numbers, and wraps text to a width by inserting line breaks.
 * Substitute handles the date, time, metadata, path and layout-name tokens through the private
 * Replace, which ignores case. The project-name and page and section tokens go through
 * string.Replace, which matches case exactly. InsertAdditionalLineBreaks measures ever-longer runs
 * of characters with GetRawLayoutTextSize until one is too wide, then breaks the line at the last
 * blank, hyphen, slash or backslash.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Globalization;

using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Compatibility;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    internal static class TextHelperClass
    {
        /// <summary>
        /// Returns text unchanged when it has no '[' at all. Otherwise text, owner and
        /// owner.Project must be non-null, because they are dereferenced. Tokens that match none of
        /// the labels below are left as they are.
        /// </summary>
        internal static String Substitute(String text, ProjectMember owner, Page page, Page activePage)
        {
          if (!text.Contains("[")) return text;
          
          IDictionary<String,String> layoutMetadata = new Dictionary<string, string>();
          String layoutName = String.Empty;
          // Only a Layout owner supplies metadata and a name; for any other owner both stay empty,
          // so the layout tokens below become empty strings.
          if (owner is Layout)
          {
              layoutMetadata = ((Layout) owner).Metadata;
              layoutName = ((Layout) owner).Name;
          }

          String projectName = String.Empty;
          String projectPath = String.Empty;
          IDictionary<String, String> projectMetadata = new Dictionary<string, string>();
          // Path and name are filled only when project metadata exists; with null metadata both
          // stay empty even if the project has a name. The name is the file name without
          // extension, so "maps/Sales.proj" gives "Sales".
          if (owner.Project.Metadata != null) {
            projectMetadata = owner.Project.Metadata;
            projectPath = owner.Project.Name;
            if (projectPath == null)
            {
              projectPath = "";
              projectName = "";
            }
            else 
              projectName = Path.GetFileNameWithoutExtension(projectPath);
          }

          CultureInfo ci = CultureInfo.CurrentCulture;
          text = Replace(text, "[Date]", DateTime.Now.ToString("d", ci));
          // For the de-DE culture the short time is followed by " Uhr".
          if (ci.Name.Equals("de-DE"))
            text = Replace(text, "[Time]", DateTime.Now.ToString("t", ci) + " Uhr");
          else
            text = Replace(text, "[Time]", DateTime.Now.ToString("t", ci));

          // A missing metadata key removes the token instead of leaving it in the text.
          if (projectMetadata.ContainsKey("ProjectAuthor"))
            text = Replace(text, "[Author]", projectMetadata["ProjectAuthor"].ToString());
          else
            text = Replace(text, "[Author]", String.Empty);

          if (projectMetadata.ContainsKey("ProjectCompany"))
            text = Replace(text, "[Company]", projectMetadata["ProjectCompany"].ToString());
          else
            text = Replace(text, "[Company]", String.Empty);

          if (projectMetadata.ContainsKey("ProjectThema"))
            text = Replace(text, "[Topic]", projectMetadata["ProjectThema"].ToString());
          else
            text = Replace(text, "[Topic]", String.Empty);

          if (layoutMetadata.ContainsKey("LayoutCreated"))
          {
            // A present key is always parsed with DateTime.Parse in the current culture, so its
            // value must be a readable date string or a FormatException is thrown.
            text = Replace(text, "[LayoutCreatedDate]", DateTime.Parse(layoutMetadata["LayoutCreated"]).ToString("d", ci));
            if (ci.Name.Equals("de-DE"))
              text = Replace(text, "[LayoutCreatedTime]", DateTime.Parse(layoutMetadata["LayoutCreated"]).ToString("t", ci) + " Uhr");
            else
              text = Replace(text, "[LayoutCreatedTime]", DateTime.Parse(layoutMetadata["LayoutCreated"]).ToString("t", ci));
          }
          else
          {
            text = Replace(text, "[LayoutCreatedDate]", String.Empty);
            text = Replace(text, "[LayoutCreatedTime]", String.Empty);
          }

          // An empty saved value is treated like a missing key.
          if (layoutMetadata.ContainsKey("LayoutSaved") && !String.IsNullOrEmpty(layoutMetadata["LayoutSaved"]))
          {
            text = Replace(text, "[LayoutSavedDate]", DateTime.Parse(layoutMetadata["LayoutSaved"]).ToString("d", ci));
            if (ci.Name.Equals("de-DE"))
              text = Replace(text, "[LayoutSavedTime]", DateTime.Parse(layoutMetadata["LayoutSaved"]).ToString("t", ci) + " Uhr");
            else
              text = Replace(text, "[LayoutSavedTime]", DateTime.Parse(layoutMetadata["LayoutSaved"]).ToString("t", ci));
          }
          else
          {
            text = Replace(text, "[LayoutSavedDate]", String.Empty);
            text = Replace(text, "[LayoutSavedTime]", String.Empty);
          }

          if (!String.IsNullOrEmpty(projectPath))
            text = Replace(text, "[Path]", projectPath);
          else
            text = Replace(text, "[Path]", String.Empty);
          
          if (!String.IsNullOrEmpty(layoutName))
            text = Replace(text, "[LayoutName]", layoutName);
          else
            text = Replace(text, "[LayoutName]", String.Empty);
          
          // From here on tokens are replaced with string.Replace, so "[projectname]" in lower case
          // is not matched.
          if (!String.IsNullOrEmpty(projectName))
            text = text.Replace("[ProjectName]", projectName);
          else
            text = text.Replace("[ProjectName]", String.Empty);
          
          if (owner is Layout && activePage != null)
          {
            // Master pages show "X". Otherwise the zero-based position is shifted by one, so the
            // first page in the section shows "1".
            if (activePage.Section.IsMasterPage(activePage.Key))
              text = text.Replace("[PagePositionInSection]", "X");
            else
              text = text.Replace("[PagePositionInSection]", (activePage.Section.GetPagePosition(activePage) + 1).ToString());
          }
          else
            text = text.Replace("[PagePositionInSection]", "X");
          
          // The count comes from the section of page, while the position above comes from the
          // section of activePage.
          if (owner is Layout && page != null)
            text = text.Replace("[PageCountInSection]", page.Section.PageCount.ToString());
          else
            text = text.Replace("[PageCountInSection]", "X");

          if (owner is Layout && activePage != null)
          {
            if (activePage.Section.IsMasterPage(activePage.Key))
              text = text.Replace("[PagePositionInLayout]", "X");
            else
              text = text.Replace("[PagePositionInLayout]", (((Layout)owner).GetPagePosition(activePage) + 1).ToString());
          }
          else
            text = text.Replace("[PagePositionInLayout]", "X");

          // Owners that are not layouts get "X" for every numbering token.
          if (owner is Layout)
            text = text.Replace("[PageCountInLayout]", ((Layout)owner).PageCount.ToString());
          else
            text = text.Replace("[PageCountInLayout]", "X");

          if (owner is Layout && page != null)
            text = text.Replace("[SectionPosition]", (((Layout)owner).GetSectionPosition(page.Section) + 1).ToString());
          else
            text = text.Replace("[SectionPosition]", "X");


          if (owner is Layout)
            text = text.Replace("[SectionCount]", ((Layout)owner).SectionCount.ToString());
          else
            text = text.Replace("[SectionCount]", "X");




          return text;
        }


        /// <summary>
        /// Rewrites text through ref and returns the measured size of the final text. Empty text,
        /// or text that already fits availableWidth, is measured without change.
        /// </summary>
        internal static Size InsertAdditionalLineBreaks(ref string text, FontDescription font, int availableWidth)
        {
          Size currentMaxSize = GetRawLayoutTextSize(text, font);

          if (!string.IsNullOrEmpty(text) && currentMaxSize.Width > availableWidth)
          {
            int i = 0;
            string newTextRun = string.Empty;

            // newTextRun holds the characters since the last line break and is measured again
            // after each added character.
            while ( i < text.Length )
            {
              // An existing "\n" starts a new run. A "\n" in the last position fails the bounds
              // test and is added to the run instead.
              if ( i+1 < text.Length && text.Substring(i, 1).Equals("\n") )
              {
                newTextRun = string.Empty;
                i++;
              }
              else if ( i+3 < text.Length && text.Substring(i, 2).Equals("\r\n") )
              {
                newTextRun = string.Empty;
                i += 2;
              }
              else
              {
                newTextRun += text[i];
                
                if ( GetRawLayoutTextSize(newTextRun.ToString(), font).Width > availableWidth )
                {
                  // The later of the last blank or the last hyphen, slash or backslash decides
                  // where the break goes.
                  int lastBlankPosition = newTextRun.LastIndexOf(' ');
                  int lastLinebreakPosition = Math.Max(newTextRun.LastIndexOf('-'), newTextRun.LastIndexOf('/'));
                  lastLinebreakPosition = Math.Max(lastLinebreakPosition, newTextRun.LastIndexOf("\\"));

                  if (lastBlankPosition > -1 && lastBlankPosition > lastLinebreakPosition)
                  {
                    // The run starts at i - Length + 1, so this is the blank's index in text. For
                    // example, with i = 10 and run "ab cd" (blank at 2), the index is 8. The blank
                    // is replaced by "\n", and scanning resumes just after it.
                    i = ((i - newTextRun.Length) + lastBlankPosition + 1);
                    text = text.Remove(i, 1);
                    text = text.Insert(i, "\n");
                    i++;
                    newTextRun = string.Empty;
                    continue;
                  }
                  else if (lastLinebreakPosition > -1)
                  {
                    // Points just past the hyphen or slash, so that character stays on the first
                    // line and "\n" is inserted after it.
                    i = ((i - newTextRun.Length) + lastLinebreakPosition + 2);
                    text = text.Insert(i, "\n");
                    i++;
                    newTextRun = string.Empty;
                    continue;
                  }
                  
                }
                // If there is no break candidate, the character stays and the run keeps growing
                // past the width.
                i++;
              }
            }
          }
          
          return GetRawLayoutTextSize(text, font);
        }

        /// <summary>
        /// Measures through DrawManager inside a very large rectangle and truncates the result to
        /// whole pixels.
        /// </summary>
        private static Size GetRawLayoutTextSize(string text, FontDescription font)
        {
          //define the size of a rectangle, since there is no generic bounding rectangle available !!!
          RectF dummyRect = DrawManager.GetLayoutTextBoundingRect(new RECTANGLE(0, 0, 100000000, -10000000), text, font);

          Size textSize = new Size((int)dummyRect.AbsWidth, (int)dummyRect.AbsHeight);
          // Adds padding of 2/5 of the font size to the width and 1/5 to the height, rounded up. A
          // size of 12 adds 5 to the width and 3 to the height.
          return new Size(textSize.Width + (int)Math.Ceiling(2.0f * font.Size / 5.0f), textSize.Height + (int)Math.Ceiling(font.Size / 5.0f));
          
        }

        /// <summary>
        /// Finds autoTextLabel regardless of case by searching a lower-cased copy of text. Each
        /// removal and insertion is applied to both strings, so positions in the copy keep matching
        /// positions in text.
        /// </summary>
        private static String Replace(String text, String autoTextLabel, String substitute)
        {
          String autoTextLabelLowerCase = text.ToLower(CultureInfo.InvariantCulture);
          String autoTextToLowerCase= autoTextLabel.ToLower(CultureInfo.InvariantCulture);

          int searchStart = 0;
          int positionAutoTextLabel;
          while ((positionAutoTextLabel = autoTextLabelLowerCase.IndexOf(autoTextToLowerCase, searchStart)) >= 0)
          {
            autoTextLabelLowerCase = autoTextLabelLowerCase.Remove(positionAutoTextLabel, autoTextToLowerCase.Length);
            text = text.Remove(positionAutoTextLabel, autoTextToLowerCase.Length);
            autoTextLabelLowerCase = autoTextLabelLowerCase.Insert(positionAutoTextLabel, substitute);
            text = text.Insert(positionAutoTextLabel, substitute);
            // Searching resumes after the inserted substitute, so a substitute that contains the
            // label is not replaced again.
            searchStart = positionAutoTextLabel + substitute.Length;
          }

          return text;
        }

    }
}
