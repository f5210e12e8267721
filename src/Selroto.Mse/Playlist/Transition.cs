/*
 * Represents a transition node whose effect, atom id and payload XML are bound through attributes.
 * Setting PayloadXml parses it into a Payload, and setting Payload copies its duration field into
 * Duration. Equality uses Path alone.
 */
using System;
using System.Xml;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Vdf;
using Selroto.Vdf.Serializing;

namespace Selroto.Mse.Playlist
{
  /// <summary>
  /// This class represents both a video (aside) transition on one element, or a scene (main dish) transition on
  /// a an entire playlist.
  /// </summary>
  public sealed class Transition : VdomNodeBase, IEquatable<Transition>
  {
    private string effect;

    [Bind("effect")]
    public string Effect { get { return effect; } set { Set(ref effect, value, "Effect"); } }

    private string payloadXml;

    private string atomId;

    [Bind("atom_id")]
    public string AtomId { get { return atomId; } set { Set(ref atomId, value, "AtomId"); } }

    [BindText(SubPath = "payload_xml")]
    public string PayloadXml
    {
      get { return payloadXml; }
      set
      {
        Set(ref payloadXml, value, "PayloadXml");
        // Runs after storing the XML, so that Payload follows every new value.
        BuildPayload();
      }
    }

    private Payload payload;
    public Payload Payload
    {
      get { return payload; }
      set
      {
        Set(ref payload, value, "Payload");

        // A null payload skips extraction, so Duration keeps its previous value.
        if (payload != null)
          ExtractPayloadValues();
      }
    }

    private string duration;
    public string Duration { get { return duration; } private set { Set(ref duration, value, "Duration"); } }

    public override string ToString()
    {
      return Description + ", " + Duration;
    }

    public bool Equals(Transition other)
    {
      if (other == null) return false;
      // A null path and an empty path count as equal.
      return Path == other.Path || ((string.IsNullOrEmpty(Path)) && (string.IsNullOrEmpty(other.Path)));
    }

    private void ExtractPayloadValues()
    {
      foreach (var field in Payload.Fields)
      {
        // If several fields are named duration, the last one wins.
        if (field.Name == "duration") Duration = Payload.GetFieldValue(field.GetPath());
      }
    }

    private void BuildPayload()
    {
      try
      {
        var xmlReader = XmlReader.Create(new System.IO.StringReader(PayloadXml));
        Payload = VdfSerializer.ReadPayload(xmlReader);
      }
      catch
      {
        // XML that cannot be read leaves the transition without a payload instead of throwing.
        Payload = null;
      }
    }
  }
}
