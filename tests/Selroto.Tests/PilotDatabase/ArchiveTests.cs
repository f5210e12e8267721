/*
 * Tests exporting a template and its elements from one Pilot database and importing them into
 * another, both through the archive connection that DatabaseBoundaryFactory creates. The source
 * holds template 100 and elements 1 and 2, and the target in the first test is built with false,
 * which the test name calls empty. ImportAsync returns maps from source ids to new ids and reports
 * progress in percent. Callbacks answers every overwrite question with one fixed value. Progress
 * records each percent and can run an action on each report, which the cancel test uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Selroto.Pilot.Database;
using Selroto.Pilot.Database.Archive;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class ArchiveTests
  {
    private sealed class Callbacks : IImportCallbacks
    {
      /// <summary>
      /// False by default, so an existing template with the same GUID is not overwritten.
      /// </summary>
      public bool Overwrite;
      public bool ShouldOverwriteTemplate(GeneratedTemplate existing, Template incoming)
      {
        return Overwrite;
      }
    }

    private sealed class Progress : IProgress<DatabaseImportProgress>
    {
      public readonly List<float> Percents = new List<float>();
      public Action OnReport = () => { };
      public void Report(DatabaseImportProgress value)
      {
        Percents.Add(value.Percent);
        OnReport();
      }
    }

    [Fact]
    public void ExportedTemplateAndElements_ImportIntoAnEmptyDatabase()
    {
      using (var source = new PilotDb())
      using (var target = new PilotDb(false))
      {
        Template template;
        Element[] elements;
        // The connection is cast to IDisposable for the using block and to IDatabaseArchive for
        // the calls.
        using (var archive = (IDisposable)DatabaseBoundaryFactory.CreateArchiveConnection(source.Config))
        {
          var a = (IDatabaseArchive)archive;
          template = a.ExportTemplate(100);
          // Element 1 is exported twice, and the import still yields only two elements.
          elements = new[] { a.ExportElement(1), a.ExportElement(2), a.ExportElement(1) };
        }
        Assert.Equal("G-100", template.Guid);
        Assert.Equal("Breaking", template.TemplateConcepts.Single().Variants.Single().CategoryName);
        Assert.Equal(2, template.TemplateControlSceneBindings.Count());
        Assert.Equal("util", template.ScriptUnits.Single().UnitName);

        var progress = new Progress();
        DatabaseImportResult result;
        using (var archive = (IDisposable)DatabaseBoundaryFactory.CreateArchiveConnection(target.Config))
        {
          var a = (IDatabaseArchive)archive;
          Exception nullElements = null;
          // Null elements throw ArgumentNullException from ImportAsync itself, not through the
          // returned task, so a plain catch sees it.
          try { a.ImportAsync(null, new[] { template }, new Callbacks(), progress, CancellationToken.None); } catch (Exception e) { nullElements = e; }
          Assert.IsType<ArgumentNullException>(nullElements);
          // The same template passed twice gives one entry in the result.
          result = a.ImportAsync(elements, new[] { template, template }, new Callbacks(), progress, CancellationToken.None).Result;
        }
        // Six reports in steps of 20 from 0 to 100, with none from the rejected call since
        // progress is shared.
        Assert.Equal(new[] { 0, 20, 40, 60, 80, 100 }, progress.Percents.Select(p => (int)Math.Round(p)));
        Assert.Single(result.Templates);
        Assert.Equal(2, result.Elements.Count);
        using (var c = target.Connect())
        {
          // Result maps are keyed by source id, so 100 and 2 give the new ids in the target.
          var newTemplate = result.Templates[100];
          Assert.Equal("Lower third", c.GetTemplateNameById(newTemplate));
          Assert.Equal("Sport", c.GetTagForTemplate(newTemplate).Text);
          Assert.Equal("News", c.GetConceptsForTemplate(newTemplate, false)[0].Text);
          Assert.Equal("Second", c.LoadDataElement(result.Elements[2]).Description);
          Assert.Equal("RENDERER SET", c.GetVizCommands(result.Elements[2]));
          Assert.Equal("Shows/Intro", c.GetAllScenesUsedByTLTemplate(newTemplate)[0]);
        }
      }
    }

    [Fact]
    public void Import_HonoursOverwriteAndCancel()
    {
      using (var source = new PilotDb())
      {
        Template template;
        using (var archive = (IDisposable)DatabaseBoundaryFactory.CreateArchiveConnection(source.Config))
        {
          template = ((IDatabaseArchive)archive).ExportTemplate(100);
        }
        // The same GUID exists: declining the overwrite fails the import.
        using (var archive = (IDisposable)DatabaseBoundaryFactory.CreateArchiveConnection(source.Config))
        {
          // The source already holds G-100, and the default callback declines the overwrite. Wait
          // wraps the task's NotSupportedException in an AggregateException.
          var task = ((IDatabaseArchive)archive).ImportAsync(new Element[0], new[] { template }, new Callbacks(), new Progress(), CancellationToken.None);
          Assert.IsType<NotSupportedException>(Assert.Throws<AggregateException>(() => task.Wait()).InnerException);
        }
        using (var target = new PilotDb(false))
        using (var archive = (IDisposable)DatabaseBoundaryFactory.CreateArchiveConnection(target.Config))
        using (var cancel = new CancellationTokenSource())
        {
          // The first progress report cancels the token.
          var progress = new Progress { OnReport = cancel.Cancel };
          var task = ((IDatabaseArchive)archive).ImportAsync(new Element[0], new[] { template }, new Callbacks(), progress, cancel.Token);
          // Wait throws once the task ends canceled.
          Assert.ThrowsAny<Exception>(() => task.Wait());
          Assert.True(task.IsCanceled);
          // Cancelled after the template: it stays.
          Assert.Equal(1L, target.Scalar("select count(*) from generated_templates where guid = 'G-100'"));
        }
      }
    }
  }
}
