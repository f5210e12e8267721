// Verbs of Selroto.Vdf.Interop: the VDF model, payload and field guest modules as the host uses them.
using System;
using System.IO;
using Selroto.Vdf.Interop;

namespace Host
{
  internal static class VdfInteropVerbs
  {
    /// <summary>Loads a model file, prints the saved model and the field names of a new payload.</summary>
    [Verb("vdf-model", "<model.xml>")]
    static int VdfModel(string[] args)
    {
      var model = new VdfModelGuestModule();
      model.Load(File.ReadAllText(args[0]));
      Console.WriteLine(model.Save());
      Console.WriteLine("fields: " + model.Instanciate().GetFieldNames());
      return 0;
    }

    /// <summary>Loads a payload bound to a model, optionally sets one field, prints the field and the saved payload.</summary>
    [Verb("vdf-payload", "<model.xml> <payload.xml> <field> [value]")]
    static int VdfPayload(string[] args)
    {
      var payload = LoadPayload(args[0], args[1]);
      var field = payload.GetField(args[2]);
      if (args.Length > 3)
      {
        field.SetValue(args[3]);
      }
      Console.WriteLine(field.GetName() + " (" + field.MediaType + ") = " + field.GetValue());
      Console.WriteLine(payload.Save());
      return 0;
    }

    /// <summary>Refreshes the linked fields of a payload from their origins and prints errors and the saved payload.</summary>
    [Verb("vdf-refresh", "<model.xml> <payload.xml>")]
    static int VdfRefresh(string[] args)
    {
      var payload = LoadPayload(args[0], args[1]);
      var callback = new PrintingCallback();
      payload.RefreshLinkedData(callback);
      Console.WriteLine(payload.Save());
      return callback.Errors == 0 ? 0 : 1;
    }

    private static IVdfPayload LoadPayload(string modelFile, string payloadFile)
    {
      var model = new VdfModelGuestModule();
      model.Load(File.ReadAllText(modelFile));
      var payload = model.Instanciate();
      payload.Load(File.ReadAllText(payloadFile));
      return payload;
    }

    private class PrintingCallback : IVdfPayloadRefreshCallback
    {
      public int Errors;
      public void OnFinished(IVdfPayload payload) { Console.WriteLine("finished"); }
      public void OnError(string message) { Errors++; Console.WriteLine("error: " + message); }
      public void OnCanceled() { Console.WriteLine("canceled"); }
    }
  }
}
