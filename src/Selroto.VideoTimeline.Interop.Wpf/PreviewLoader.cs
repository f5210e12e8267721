/*
 * Turns a media item into a stream of preview images for the timeline control. LoadPreviews builds
 * a per-call request and works out sample times from the duration and rate. With samples it goes
 * to LoadMultiple, which sends them to the shared client in batches of ten as image-set snapshot
 * requests and maps each returned image back to its time; with none, LoadSingle produces one image
 * for the whole item. Client results pass through replay subjects so late subscribers still see
 * every item, and any error is rewrapped with a readable message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Selroto.Utilities.Image;
using Selroto.VideoTimeline.Controls.Wpf;
using Selroto.FenleRio.PreviewServer.Client;
using Selroto.XmlWrappers;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    /// <summary>
    /// This class loads and caches preview images from the preview server in the background
    /// and sends it to the WPF Video Timeline Control.
    /// </summary>
	public class PreviewLoader : PreviewImageSource
	{
		/// <summary>
		/// Images per second of item duration; GetPositions multiplies it by the duration to size
		/// the sample set, so zero or a small rate sends every item down the single-image path.
		/// </summary>
		private readonly int framesPerSecond;
		/// <summary>
		/// One client shared by every request from this loader; it both fetches previews and builds
		/// request URLs.
		/// </summary>
		private readonly PreviewServerClient client;

        /// <summary>
        /// Initializes a new instance of the PreviewLoader class.
        /// </summary>
        /// <param name="previewServerUrl">The Url to the Preview Server</param>
        /// <param name="framesPerSecond">The desired number of preview images to return per second</param>
        public PreviewLoader(Uri previewServerUrl, int framesPerSecond)
		{
			if (previewServerUrl == null)
				throw new ArgumentNullException(@"previewServerUrl");
			
			client = new PreviewServerClient(previewServerUrl);
			this.framesPerSecond = framesPerSecond;
		}

		/// <summary>
		/// The id is the item's payload URI. When the duration holds at least two images at the
		/// configured rate, image sets at evenly spread positions are requested in batches of ten;
		/// otherwise one image stands for the whole item. Failures end the sequence with an
		/// exception whose message says what the preview server reported.
		/// </summary>
		public override IObservable<PreviewImage> LoadPreviews(string id, int width, int height, TimeSpan duration, bool loadImageStream)
		{
			// new Uri(id) runs before any observable exists, so a malformed or relative id throws
			// here directly instead of arriving through the Catch below.
			var request = new PreviewLoaderRequest(this)
			{
				PayloadUri = new Uri(id),
				Width = width,
				Height = height,
				Duration = duration,
				LoadImageStream = loadImageStream
			};
			// Must run before Positions is read; it fills Positions and, only when that is
			// non-empty, the jump-position batches that LoadMultiple reads.
			request.CalculatePositions();
			var previews = request.Positions.Count > 0 ? LoadMultiple(request) : LoadSingle(request);
			// Every failure, whatever its type, becomes a plain Exception that keeps the original
			// as InnerException.
			return previews.Catch<PreviewImage, Exception>(
				exception => Observable.Throw<PreviewImage>(new Exception(GetPreviewExceptionMessage(exception), exception)));
		}

		/// <summary>
		/// Per-call state: the caller's parameters plus the sample times derived from them and the
		/// loader's rate.
		/// </summary>
		private class PreviewLoaderRequest
		{
			private readonly PreviewLoader previewLoader;

			public PreviewLoaderRequest(PreviewLoader previewLoader)
			{
				this.previewLoader = previewLoader;
			    Result = new ReplaySubject<PreviewImage>();
			}

			public ReplaySubject<PreviewImage> Result { get; }

		    public Uri PayloadUri { get; set; }
			public int Width { get; set; }
			public int Height { get; set; }
			public TimeSpan Duration { get; set; }
			public bool LoadImageStream { get; set; }
			public List<TimeSpan> Positions { get; private set; }
			public IEnumerable<JumpPosition> JumpPositions { get; private set; }
			public IEnumerable<IList<JumpPosition>> BufferedJumpPositions { get; private set; }

			public TimeSpan PreviewDuration
			{
				get
				{
					if (Positions.Count > 0)
					{
						// Splits the item evenly among the samples, e.g. 10 s over 20 positions
						// gives 0.5 s each; with no positions the whole duration belongs to the
						// one image.
						return new TimeSpan((Duration.Ticks/Positions.Count));
					}

					return Duration;
				}
			}

			public void CalculatePositions()
			{
				Positions = GetPositions(Duration, previewLoader.framesPerSecond);
				if (Positions.Count > 0)
				{
					JumpPositions = CreateJumpPositions(Positions);
					// Chunks of at most ten, the last possibly shorter: 25 positions become 10, 10
					// and 5, each sent as one server request.
					BufferedJumpPositions = JumpPositions.Buffer(10);
				}
			}
		}

		private static SnapshotRequest GetSnapshotRequest(int width, int height)
		{
			return new SnapshotRequest
			{
				VideoModeRequest = new VideoModeRequest
				{
					Width = width,
					Height = height
				}
			};
		}

		private static SnapshotRequest GetSnapshotRequest(int width, int height, ICollection<JumpPosition> jumpPositions)
		{
			var snapshotRequest = GetSnapshotRequest(width, height);
			snapshotRequest.SetImageSetRequest(jumpPositions);
			return snapshotRequest;
		}

		private static IEnumerable<JumpPosition> CreateJumpPositions(IEnumerable<TimeSpan> positionList)
		{
			var timespans = positionList.ToArray();
			var positions = new JumpPosition[timespans.Length];
			for (var i = 0; i < timespans.Length; i++)
			{
				// Positions go to the server as absolute seconds in single precision.
				positions[i] = new JumpPosition
				{
					JumpType = JumpType.AbsolutePosition,
					AbsolutePosition = (float)timespans[i].TotalSeconds
				};
			}
			return positions;
		}

		private static List<TimeSpan> GetPositions(TimeSpan duration, int imagesPerSecond)
		{
			var positions = new List<TimeSpan>();
			// Truncates toward zero: 0.9 s at 2 per second gives 1, which is below two and yields
			// an empty list.
			var numberOfImages = (int)(duration.TotalSeconds * imagesPerSecond);
			if (numberOfImages < 2)
				return positions;

			var position = new TimeSpan(0L);
			positions.Add(position);
			// One image already sits at zero, so the rest are spread over n-1 steps to make the
			// last land on the duration itself; 10 s at 2 per second gives 20 images, step 10/19
			// s, positions 0 to 10 s inclusive.
			numberOfImages--;
			var stepTime = TimeSpan.FromSeconds(duration.TotalSeconds / numberOfImages);
			for (var i = 0; i < numberOfImages; ++i)
			{
				position += stepTime;
				positions.Add(position);
			}
			return positions;
		}

		private static string GetPreviewExceptionMessage(Exception exception)
		{
			var previewException = exception as PreviewException;
			if (previewException != null)
			{
				switch (previewException.ErrorCode)
				{
					case PreviewErrorCode.ErrorReturnedByServer:
						// A server error report is reported with the server's description and its
						// error code.
						var firstError = previewException.ServerErrorReport;
						return $"{firstError.ExtendedDescription} ({firstError.Code})";

					// Timeouts and unreachable hosts get a fixed message instead of the client's
					// own text.
					case PreviewErrorCode.CommunicationError:
						return @"The Preview Server could not be reached and the request timed out.";

					default:
						return previewException.Message;
				}
			}
			// Exceptions not raised as PreviewException keep their own message.
			return exception.Message;
		}

		private IObservable<PreviewImage> LoadSingle(PreviewLoaderRequest request)
	    {
            var snapshotDetails = GetSnapshotRequest(request.Width, request.Height);

            var previewRequest = new PreviewRequest().WithPayload(request.PayloadUri).WithSnapshotDetails(snapshotDetails);

			// Only with LoadImageStream does this path contact the server; otherwise it emits a
			// URL with no stream for the control to load.
			if (request.LoadImageStream)
			{
				return Fetch(previewRequest).Select(preview => CreateSingleResult(preview.SelfLink, preview.ImageStream, request));
			}

			var uri = client.BuildRequestUrl(previewRequest);
			var previewImage = CreateSingleResult(uri, null, request);
			// A replay subject completed before it is returned still hands the single image to any
			// later subscriber.
			var result = new ReplaySubject<PreviewImage>();
			result.OnNext(previewImage);
			result.OnCompleted();
			return result;
        }

		private PreviewImage CreateSingleResult(Uri previewUrl, System.IO.Stream imageStream, PreviewLoaderRequest request)
	    {
            return new PreviewImage(previewUrl, imageStream)
            {
                Position = new TimeSpan(0L),
                ItemDuration = request.PreviewDuration,
                Duration = request.Duration
            };
        }

		private IObservable<PreviewImage> LoadMultiple(PreviewLoaderRequest request)
		{
			// SelectMany merges the batch requests, so images from different batches can
			// interleave and arrive out of time order; each image carries its own Position.
			return request.BufferedJumpPositions.ToObservable().SelectMany(posList => {

                // ImageSetIndex counts within this batch, not the whole list, which is why the
                // batch list is captured to recover each image's time.
                return LoadPreviewsFromPositions(request.PayloadUri, request.Width, request.Height, request.Duration, posList)
                    .Select(preview => new PreviewImage(preview.SelfLink, preview.ImageStream)
                    {
                        Position = TimeSpan.FromSeconds(posList[preview.ImageSetIndex].AbsolutePosition),
                        ItemDuration = request.Duration,
                        Duration = request.PreviewDuration
                    });
			});
		    
        }

		private IObservable<Preview> LoadPreviewsFromPositions(Uri payloadUri, int width, int height, TimeSpan duration, ICollection<JumpPosition> positions)
		{
			if (payloadUri == null)
				throw new ArgumentNullException(@"payloadUri");
			var snapshotDetails = GetSnapshotRequest(width, height, positions);
			// Whole item length in milliseconds, e.g. 10 s becomes 10000; Convert rounds and
			// throws OverflowException for negative or out-of-range values.
			snapshotDetails.TotalStretchLength = Convert.ToUInt32(duration.TotalMilliseconds);
            var request = new PreviewRequest().WithPayload(payloadUri).WithSnapshotDetails(snapshotDetails);
            return Fetch(request);
		}

		private IObservable<Preview> Fetch(PreviewRequest request)
		{
			var receptor = new ReplaySubject<Preview>();
			// Subscribing the replay subject here subscribes the client's sequence once, right
			// away, and each later subscriber still receives every item and the final
			// notification, even those that came before it subscribed.
			client.Fetch(request).Subscribe(receptor);
			return receptor;
		}
	}
}
