/*
 * Plain settable holder for a version and an aspect value, implementing IVizState.
 */
using System;
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client {
	public class VizState : IVizState {
		public IVizVersion Version { get; set; }

		public double Aspect { get; set; }
	}
}
