/*
 * Builds VdcpHandler objects for models that the caller supplies, and every handler shares the
 * single MSE connection and entity resolver captured at construction.
 */
namespace Selroto.Mse.Handler
{
	using System;
    using Selroto.Mse.Directory;
    using Selroto.Mse.Handler.Model;
	using Selroto.Mse.MseClient;
	
	public class VdcpHandlerFactory
	{
        private readonly MseConnection mseConnection;
		private readonly CompositeEntityResolver compositeEntityResolver;
		
		public VdcpHandlerFactory(MseConnection mseConnection, CompositeEntityResolver compositeEntityResolver)
		{
            if (mseConnection == null) throw new ArgumentNullException("mseConnection");
			if (compositeEntityResolver == null) throw new ArgumentNullException("compositeEntityResolver");

            this.mseConnection = mseConnection;
			this.compositeEntityResolver = compositeEntityResolver;
		}
		
		public CompositeEntityResolver CompositeEntityResolver
		{
			get { return this.compositeEntityResolver; }
		}
		
		/// <summary>
		/// Uses the VdcpHandler constructor that takes a model, so nothing is loaded from
		/// /scheduler/vdcp_client. The model's values are kept as given, unlike with the
		/// two-argument constructor, which loads them.
		/// </summary>
		public VdcpHandler CreateHandler(VdcpHandlerModel model) {
       		if (model == null) throw new ArgumentNullException("model");

		    return new VdcpHandler(this.mseConnection, model, CompositeEntityResolver);
		}
	}
}
