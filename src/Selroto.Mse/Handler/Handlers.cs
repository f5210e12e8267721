/*
 * Keeps a live set of handler view models in step with the handler models of one MseConnection and
 * sorts them into lists by kind. A CollectionWrapper mirrors the model collection into allHandlers
 * and builds each view model through the nested HandlerFactory. Its ItemAdded and ItemRemoved
 * events update the typed lists and raise NotifyHandlerAdded. The Create methods never build view
 * models themselves: they add a model with a generated name to the model collection and then look
 * up the resulting handler by that name. Deleting works the same way in reverse, by removing the
 * model, and completeness is read from and forwarded from the aggregate handler model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.Directory;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Handler
{
    public class Handlers : NotifyPropertyChangedBase, ICompletable
    {
        private readonly MseConnection mse;
        /// <summary>
        /// Source of truth for the handlers; every list in this class is derived from its
        /// HandlerCollection.
        /// </summary>
        private readonly AllHandlersModel allHandlerModels;

        /// <summary>
        /// Filled and emptied by the wrapper; the typed lists below are subsets kept in step by
        /// AllHandlers_ItemAdded and AllHandlers_ItemRemoved.
        /// </summary>
        private readonly ObservableCollection<HandlerBase> allHandlers = new ObservableCollection<HandlerBase>();
        private readonly ObservableCollection<MvcpHandler> mvcpHandlerList = new ObservableCollection<MvcpHandler>();
        private readonly ObservableCollection<VideoHandler> vizVideoHandlerList = new ObservableCollection<VideoHandler>();
        private readonly ObservableCollection<VizHandler> vizHandlerList = new ObservableCollection<VizHandler>();
        private readonly ObservableCollection<VdcpHandler> vdcpHandlerList = new ObservableCollection<VdcpHandler>();
        /// <summary>
        /// Holds both MVCP handlers and Viz video handlers; a handler here is also in its own typed
        /// list.
        /// </summary>
        private readonly ObservableCollection<VizAndVideoHandlerBase> videoOutputList = new ObservableCollection<VizAndVideoHandlerBase>();

        public Handlers(MseConnection mse)
        {
            if (mse == null)
                throw new ArgumentNullException("mse");

            // Must be assigned before the wrapper is created, because the HandlerFactory
            // constructor reads parent.mse.
            this.mse = mse;

            allHandlerModels = new AllHandlersModel(this.mse.MseConnectionModel);
            // Only the IsComplete change is passed on, see VizOrVideoHandlerModelsPropertyChanged.
            allHandlerModels.PropertyChanged += VizOrVideoHandlerModelsPropertyChanged;

            wrapper = new CollectionWrapper<HandlerBase, HandlerBaseModel>(
              allHandlerModels.HandlerCollection, allHandlers, new HandlerFactory(this));

            wrapper.ItemAdded += AllHandlers_ItemAdded;
            wrapper.ItemRemoved += AllHandlers_ItemRemoved;
        }

        public delegate void NotifyHandlerAddedEvent(object sender, NotifyHandlerAddedEventArgs ca);

        public ObservableCollection<VideoHandler> VideoHandlers
        {
            get { return vizVideoHandlerList; }
        }

        public ObservableCollection<MvcpHandler> MvcpHandlers
        {
            get { return mvcpHandlerList; }
        }

        public ObservableCollection<VizHandler> VizHandlers
        {
            get { return vizHandlerList; }
        }

        public ObservableCollection<VizAndVideoHandlerBase> VideoOutputs
        {
            get { return videoOutputList; }
        }

        public ObservableCollection<VdcpHandler> VdcpHandlers
        {
            get { return vdcpHandlerList; }
        }

        public event NotifyHandlerAddedEvent NotifyHandlerAdded;

        public bool IsComplete
        {
            get { return allHandlerModels.IsComplete; }
            // Any assignment throws; completeness follows the aggregate model alone.
            set { throw new NotSupportedException("Changing of the value of the IsComplete property is not allowed externally, as this object manages its own state."); }
        }

        /// <summary>
        /// Rules for the resolver of the default VdcpHandlerFactory, playlist rule first and then
        /// show rule; the array is wrapped read-only so callers cannot change the shared static
        /// list.
        /// </summary>
        static public readonly ReadOnlyCollection<CompositeEntityResolutionRule> DefaultVdcpTargetResolutionRules = new ReadOnlyCollection<CompositeEntityResolutionRule>(
            new CompositeEntityResolutionRule[] { new PlaylistResolutionRule(), new ShowResolutionRule() }
        );

        public VdcpHandlerFactory VdcpHandlerFactory
        {
	        // Resolved on first access and cached. A VdcpHandlerFactory registered with the
	        // connection's service locator takes precedence; a null result, or a service of
	        // another type, falls through to a factory built with a CompositeEntityResolver over
	        // the default rules.
	        get
	        {
                if (vdcpHandlerFactory == null)
                {
                    vdcpHandlerFactory = mse.ServiceLocator.GetService(typeof(VdcpHandlerFactory)) as VdcpHandlerFactory;

                    if (vdcpHandlerFactory == null)
                    {
                        var entityResolver = new CompositeEntityResolver(mse, DefaultVdcpTargetResolutionRules);
                        vdcpHandlerFactory = new VdcpHandlerFactory(mse, entityResolver);
                    }
                }
                return vdcpHandlerFactory;
	        }
        }


        /// <summary>
        /// Only VideoHandlers with UseTransitions set are reinitialised; the others are left
        /// untouched.
        /// </summary>
        public void ReinitialiseTransitionVideoHandlers()
        {
            foreach (var handlerModel in VideoHandlers)
            {
                if (handlerModel.UseTransitions)
                {
                    handlerModel.Reinitialise();
                }
            }
        }

        /// <summary>
        /// Checks each top-level handler's own name first, then the names of an MVCP handler's
        /// channels, and returns the first match in list order; names compare exactly and
        /// case-sensitively, and no match gives null.
        /// </summary>
        public HandlerBase FindHandler(string handlerName)
        {
            foreach (var handler in allHandlers)
            {
        	    if (handler.Name.Equals(handlerName))
        	        return handler;

        	    if (handler is MvcpHandler)
        	    {
                    foreach (var channel in (handler as MvcpHandler).Channels.Where(channel => channel.Name.Equals(handlerName)))
                    return channel;
        	    }
            } 
            return null;
        }

        public VizHandler CreateVizHandler()
        {
            var model = CreateVizHandlerModel();
            // The new view model is found by name after the Add, so the result is whatever the
            // wrapper placed in allHandlers for that model; if nothing with that name is there,
            // the result is null.
            return (VizHandler)FindHandler(model.Name);
        }

        public MvcpHandler CreateMvcpHandler()
        {
            var model = CreateMvcpHandlerModel();
            return (MvcpHandler)FindHandler(model.Name);
        }

        public VizVideoHandler CreateVizVideoHandler()
        {
            var model = CreateVideoHandlerModel();
            return (VizVideoHandler)FindHandler(model.Name);
        }

        public VdcpHandler CreateVdcpHandler(string requestedName)
        {
            var model = CreateVdcpHandlerModel(requestedName);
            return (VdcpHandler)FindHandler(model.Name);
        }

        public void DeleteHandler(HandlerBase handler)
        {
            // Removes only the model; the typed lists are updated in AllHandlers_ItemRemoved when
            // the wrapper reports the removal.
            allHandlerModels.HandlerCollection.Remove(handler.Model);
        }

        /// <summary>
        /// The first handler whose name matches decides, and its Type string maps to a playout
        /// type, e.g. "timematch" gives TimeMatch; an unknown type or an unknown name both give
        /// Normal.
        /// </summary>
        public PlayoutTypes ResolvePlayoutType(string name)
        {
            foreach (var handler in allHandlers)
            {
                if (handler.Name.Equals(name))
                {
                    switch (handler.Type)
                    {
                        case "carousel":
                            return PlayoutTypes.Carousel;
                        case "timematch":
                            return PlayoutTypes.TimeMatch;
                        case "timetrigger":
                            return PlayoutTypes.TimeTrigger;
                        case "relative":
                            return PlayoutTypes.Relative;
                        default:
                            return PlayoutTypes.Normal;
                    }
                }
            }
            return PlayoutTypes.Normal;
        }

        /// <summary>
        /// Assigns the publishing point's Id and Uri to every Video, MVCP and Viz handler on the
        /// given host and returns how many were changed, 0 when none match.
        /// </summary>
        public int SetPublishingPointForHost(string host, PublishingPoint publishingPoint)
        {
            int updatedCount = 0;

            foreach (var videoHandler in VideoHandlers.Where(h => h.Host == host))
            {
                updatedCount++;
                videoHandler.PublishingPointId = publishingPoint.Id;
                videoHandler.PublishingPointUri = publishingPoint.Uri;
            }

            foreach (var mvcpHandler in MvcpHandlers.Where(h => h.Host == host))
            {
                updatedCount++;
                mvcpHandler.PublishingPointId = publishingPoint.Id;
                mvcpHandler.PublishingPointUri = publishingPoint.Uri;
            }

            // Viz hosts may carry a port, so only the part before the first colon is compared:
            // "render1:6100" matches host "render1".
            foreach (var vizHandler in VizHandlers.Where(h => h.Host.Split(':')[0] == host))
            {
                updatedCount++;
                vizHandler.PublishingPointId = publishingPoint.Id;
                vizHandler.PublishingPointUri = publishingPoint.Uri;
            }

            return updatedCount;
        }

        private static void RemoveHandlerFromList<T>(string name, ICollection<T> handlerList) where T : HandlerBase
        {
            foreach (var handlerModel in handlerList)
            {
                if (handlerModel.Name.Equals(name))
                {
                    // The removed event fires while the handler is still in the list.
                    handlerModel.FireHandlerRemovedEvent();
                    handlerList.Remove(handlerModel);
    	            // Returning at once is required: continuing the foreach after Remove would go
    	            // on enumerating the collection just changed, which throws.
    	            return;            
                }
            }
        }

        // Find the first Handler name matching the prefix and append a new character until the sequence is unique
        private static String CreateUniqueHandlerName(string prefix, IEnumerable<HandlerBase> handlers)
        {
            var random = new Random();
            // Random.Next excludes its upper bound, so letters run from 'a' to 'y'. Example:
            // prefix "viz_video" may start as "viz_video_k"; if an existing name starts with that,
            // letters are added, giving something like "viz_video_kq".
            string hName = prefix + "_" + (char)random.Next('a', 'z');
            foreach (var model in handlers)
            {
                // Each existing name is checked once in order, and the candidate grows for as long
                // as that name starts with it.
                while (model.Name.StartsWith(hName))
                {
                    hName = hName + (char)random.Next('a', 'z');
                }
            }
            return hName;
        }

        private MvcpHandlerModel CreateMvcpHandlerModel()
        {
            // The name is made unique only against other MVCP handlers.
            var newModel = new MvcpHandlerModel { Name = CreateUniqueHandlerName("mvcp_server", MvcpHandlers) };

            allHandlerModels.HandlerCollection.Add(newModel);

            return newModel;
        }

        private VizHandlerModel CreateVizHandlerModel()
        {
            var newModel = new VizHandlerModel {Name = CreateUniqueHandlerName("viz_background", VizHandlers)};

            allHandlerModels.HandlerCollection.Add(newModel);

            return newModel;
	    }

        private VizVideoHandlerModel CreateVideoHandlerModel()
        {
            var hName = CreateUniqueHandlerName("viz_video", VideoHandlers);
            var newModel = new VizVideoHandlerModel {Name = hName};

            allHandlerModels.HandlerCollection.Add(newModel);

            return newModel;
        }

        private VdcpHandlerModel CreateVdcpHandlerModel(string requestedName)
        {
            var useRequestedName   = requestedName;
            // The requested name is kept unless another VDCP handler already has exactly that
            // name; then a random suffix is added, so "vdcp" becomes something like "vdcp_m".
            var handlerNameIsTaken = VdcpHandlers.Any(existingHandler => existingHandler.Name == requestedName);

            if (handlerNameIsTaken)
            {
                useRequestedName = CreateUniqueHandlerName(requestedName, VdcpHandlers);
            }

            var newModel = new VdcpHandlerModel { Name = useRequestedName };

            allHandlerModels.HandlerCollection.Add(newModel);

            return newModel;
        }

        private void RemoveHandlerFromMvcpList(string name)
        {
            // Fires removed events for the handler and each of its channels, unsubscribes from its
            // channel notifications and removes it; the return after Remove stops enumerating the
            // collection just changed.
            foreach (var m in MvcpHandlers.Where(hvm => hvm.Name.Equals(name)))
            {    
                m.FireHandlerRemovedEvent();
                foreach (var channelviewmodel in m.Channels)
                    channelviewmodel.FireHandlerRemovedEvent();
                m.NotifyChannelAdded -= NotifyMvcpChannelAdded;
                MvcpHandlers.Remove(m);
                return;
            }
        }

        /// <summary>
        /// Each handler goes into one typed list, and MVCP and Viz video handlers also join the
        /// video output list. MVCP handlers are subscribed so that channels added later also raise
        /// NotifyHandlerAdded. Kinds not tested here stay only in allHandlers.
        /// </summary>
        private void AddHandlerToCustomLists(HandlerBase handler)
        {
            if (handler is MvcpHandler)
            {
                var m = (MvcpHandler)handler;
                m.NotifyChannelAdded += NotifyMvcpChannelAdded;
                mvcpHandlerList.Add(m);
                videoOutputList.Add(m);
            }
            else if (handler is VizVideoHandler)
            {
                var vizVideoHandler = (VizVideoHandler) handler;
                vizVideoHandlerList.Add(vizVideoHandler);
                videoOutputList.Add(vizVideoHandler);
            }
            else if (handler is VizHandler)
                vizHandlerList.Add(handler as VizHandler);
            else if (handler is VdcpHandler)
                vdcpHandlerList.Add(handler as VdcpHandler);
        }

        private void NotifyMvcpChannelAdded(object sender, NotifyHandlerAddedEventArgs ca)
        {
            // Re-raises a channel added to an MVCP handler as this object's NotifyHandlerAdded.
            DoNotifyHandlerAdded(ca.Handler);
        }

        // Custom holders are filled by Handlers collection changed event below
        private void RemoveHandler(HandlerBase handler)
        {
            // VideoHandler is tested before VizAndVideoHandlerBase, so video handlers leave
            // VideoHandlers and other Viz-and-video handlers leave VizHandlers.
            if (handler is MvcpHandler)
                RemoveHandlerFromMvcpList(handler.Name);
            else if (handler is VideoHandler)
                RemoveHandlerFromList(handler.Name, VideoHandlers);
            else if (handler is VizAndVideoHandlerBase)
                RemoveHandlerFromList(handler.Name, VizHandlers);
            else if (handler is VdcpHandler)
                RemoveHandlerFromList(handler.Name, VdcpHandlers);
        }

        private void DoNotifyHandlerAdded(HandlerBase h)
        {
            // With no subscribers nothing is raised.
            if (NotifyHandlerAdded != null)
                NotifyHandlerAdded(this, new NotifyHandlerAddedEventArgs(h));
        }

        private void RemoveOutput(HandlerBase h)
        {
            // Only video handlers are taken out of VideoOutputs here.
            if (h is VideoHandler)
                RemoveHandlerFromList(h.Name, VideoOutputs);
        }

        private void VizOrVideoHandlerModelsPropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsComplete") FirePropertyChanged(e.PropertyName);
        }

        private VdcpHandlerFactory vdcpHandlerFactory;

        private readonly CollectionWrapper<HandlerBase, HandlerBaseModel> wrapper;

        /// <summary>
        /// Picks the view model type from the model's runtime type, and the first matching test
        /// wins. VDCP models go through the parent's VdcpHandlerFactory, so a factory from the
        /// service locator is used when one is registered. Any other model becomes a plain
        /// HandlerBase.
        /// </summary>
        private class HandlerFactory : IViewModelFactory<HandlerBase, HandlerBaseModel>
        {
            private readonly Handlers parent;
            private readonly MseConnection mse;

            public HandlerFactory(Handlers parent)
            {
                this.parent = parent;
                this.mse = parent.mse;
            }

            public HandlerBase CreateViewModel(HandlerBaseModel model)
            {
                if (model is VizHandlerModel)
                    return new VizHandler(model as VizHandlerModel);

                if (model is VizVideoHandlerModel)
                    return new VizVideoHandler(model as VizVideoHandlerModel);
                
                if (model is MvcpHandlerModel)
                    return new MvcpHandler(model as MvcpHandlerModel, mse);

                if (model is VdcpHandlerModel)
                    return parent.VdcpHandlerFactory.CreateHandler(model as VdcpHandlerModel);

                return new HandlerBase(model);
            }
        }


        private void AllHandlers_ItemRemoved(HandlerBase handler)
        {
            // Output list first, then the typed list, whose removal also fires the removed events.
            RemoveOutput(handler);
            RemoveHandler(handler);
        }

        private void AllHandlers_ItemAdded(HandlerBase handler)
        {
            // Raises NotifyHandlerAdded for the handler and then for each channel it has at this
            // moment; channels added later arrive through NotifyMvcpChannelAdded.
            AddHandlerToCustomLists(handler);
            DoNotifyHandlerAdded(handler);

            if (handler is MvcpHandler)
            {
                foreach (var channel in (handler as MvcpHandler).Channels)
                {
                    DoNotifyHandlerAdded(channel);
                }
            }
        }
    }
}
