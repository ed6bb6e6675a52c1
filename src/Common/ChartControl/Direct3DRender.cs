/*
 * Wraps a native hardware-rendering library so WPF can show its Direct3D 9 surface through a
 * D3DImage, exposed as RenderedBrush. Init gets a native surface id, builds a scene of Width by
 * Height, sets the scene pointer as the image's back buffer and hooks CompositionTarget.Rendering.
 * From then on, each WPF frame with DirtyFlag set locks the image, lets the native side draw,
 * marks the drawn region dirty and unlocks. Line data enters through AddLine, AddLines and Clear,
 * and TestHit queries line ids at a point, all under lock(this) so native calls on the surface
 * don't interleave. Losing the front buffer releases the scene, and regaining it rebuilds the
 * scene and raises RenderAvailabilityChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class Direct3DRender
    {
        private const string dll = "Keysight.BenchVue.Common.Chart.HardwareRendering.dll";
        /// <summary>
        /// Request for a redraw: OnRendering only renders while it is true, and PostRenderStep
        /// clears it; volatile so a write from any thread is seen by the UI-thread Rendering
        /// handler.
        /// </summary>
        public volatile bool DirtyFlag;
        private D3DImage di;
        /// <summary>
        /// Native surface pointer used as the D3DImage back buffer; IntPtr.Zero means no scene, and
        /// CreateRenderingScene throws unless it is zero.
        /// </summary>
        private IntPtr scene;
        public ImageBrush RenderedBrush;
        public int Width, Height;
        /// <summary>
        /// Reentrancy guard: while set, OnRendering and UpdateScene return at once.
        /// </summary>
        private volatile bool IsInRenderThread;
        private bool IsInitialized;
        public bool IsAbleToRender;
        /// <summary>
        /// Id returned by CreateSurface in Init and passed to every native call.
        /// </summary>
        private int surfaceId;

        #region Interop
        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern void Initialize();

        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern int CreateSurface();

        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern IntPtr InitializeScene(int id, int width, int height);

        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern IntPtr ResizeScene(int id, int width, int height);

        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern void RenderScene(int id, ref SIZE drawSize);

        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern void ReleaseScene(int id);

        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern void ClearScene(int id);

        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern void AddLine(int id, int lineId, FPOINT[] points, int pointsCount, uint color, float thickness, uint dash, uint isHitTestable);

        [DllImport("Keysight.BenchVue.Common.Chart.HardwareRendering.dll")]
        static extern int TestHit(int id, int x, int y, int[] ids, int idsLength);
        #endregion

        public event EventHandler UnableToCreateDirect3dSurface;
        public event EventHandler RenderAvailabilityChanged;

        private ManualResetEvent renderThreadDoneEvent = new ManualResetEvent(true);

        public Direct3DRender() { }

        /// <summary>
        /// Throws on a second successful call. On failure the surface id is still created, but
        /// RenderedBrush stays null and IsInitialized stays false, so Init may be called again; no
        /// UnableToCreateDirect3dSurface event is raised from here, only the false return.
        /// </summary>
        public bool Init(int width, int height)
        {
            if (this.IsInitialized)
            {
                throw new Exception("Direct3DRender already initialized.");
            }

            this.Width = width;
            this.Height = height;

            di = new D3DImage();

            // Attached before the scene is built so that later loss and return of the front buffer
            // are tracked.
            di.IsFrontBufferAvailableChanged += OnIsFrontBufferAvailableChanged;

            surfaceId = CreateSurface();

            IsAbleToRender = CreateRenderingScene(isDoingInitializeStep: true);

            if (IsAbleToRender)
            {
                RenderedBrush = new ImageBrush(di);
                IsInitialized = true;
            }
            return IsInitialized;
        }

        /// <summary>
        /// Runs when the D3DImage front buffer comes or goes, as on a lost device: a lost buffer
        /// releases the scene, a returning one rebuilds it, and listeners hear of both cases.
        /// lock(this) is reentrant, so the nested locks in the called methods don't block.
        /// </summary>
        void OnIsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            lock (this)
            {
                if (di.IsFrontBufferAvailable)
                {
                    IsAbleToRender = CreateRenderingScene(isDoingInitializeStep: false);
                }
                else
                {
                    ReleaseRenderingScene();
                    IsAbleToRender = false;
                }

                if (RenderAvailabilityChanged != null)
                {
                    RenderAvailabilityChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the front buffer is unavailable. A zero or
        /// negative width or height leaves scene at zero, which counts as failure. OnRendering is
        /// subscribed only on success, so the unsubscribe in ReleaseRenderingScene pairs with it.
        /// </summary>
        private bool CreateRenderingScene(bool isDoingInitializeStep)
        {
            if (!di.IsFrontBufferAvailable)
            {
                return false;
            }

            lock (this)
            {
                if (scene != new IntPtr(0))
                {
                    throw new Exception($"Direct3dRender scene already initialized for surfaceId {this.surfaceId}");
                }

                if (Width > 0 & Height > 0)
                {
                    scene = InitializeScene(surfaceId, Width, Height);
                }
                if (scene != new IntPtr(0))
                {
                    // SetBackBuffer has to run between Lock and Unlock of the D3DImage.
                    di.Lock();
                    di.SetBackBuffer(D3DResourceType.IDirect3DSurface9, scene);
                    di.Unlock();
                    CompositionTarget.Rendering += OnRendering;
                }
                else
                {
                    // Raised only for rebuild attempts; during Init the caller learns of failure
                    // from the return value.
                    if (!isDoingInitializeStep)
                    {
                        this.UnableToCreateDirect3dSurface?.Invoke(this, EventArgs.Empty);
                    }
                    return false;
                }
            }
            return true;
        }

        private void ReleaseRenderingScene()
        {
            lock (this)
            {
                // Unsubscribing before the native release means no later frame renders into a
                // released scene.
                CompositionTarget.Rendering -= OnRendering;
                ReleaseScene(surfaceId);
                scene = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Called once per WPF frame on the UI thread; frames with nothing changed or with a render
        /// already running make no native call.
        /// </summary>
        void OnRendering(object sender, EventArgs e)
        {
            if (this.IsInRenderThread)
            {
                return;
            }

            if (!DirtyFlag)
            {
                return;
            }

            UpdateScene();
        }

        /// <summary>
        /// The D3DImage lock taken here is held through RenderStep and released by PostRenderStep.
        /// If the scene pointer is zero while the front buffer is available, the
        /// release-then-create order clears Rendering first so the rebuild subscribes OnRendering
        /// only once.
        /// </summary>
        void UpdateScene()
        {
            if (this.IsInRenderThread)
            {
                return;
            }

            this.IsInRenderThread = true;

            if (di.IsFrontBufferAvailable)
            {
                if (scene != IntPtr.Zero)
                {
                    di.Lock();
                    SIZE dirtyRect = new SIZE();
                    RenderStep(ref dirtyRect);
                    PostRenderStep(dirtyRect);
                }
                else
                {
                    ReleaseRenderingScene();
                    IsAbleToRender = CreateRenderingScene(false);
                }
            }

            this.IsInRenderThread = false;
        }

        /// <summary>
        /// Completion half of a background render: PostRenderStep unlocks the image, so the image
        /// must have been locked before the worker started.
        /// </summary>
        private void renderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SIZE dirtyRect = (SIZE)e.Result;
            PostRenderStep(dirtyRect);
        }

        /// <summary>
        /// Clamps the native extent to the image size before marking it dirty; for example a
        /// reported 1200 by 800 on a 1000 by 600 image gives a dirty rect of 1000 by 600 at the
        /// origin.
        /// </summary>
        private void PostRenderStep(SIZE size)
        {
            if (size.Height > di.Height)
            {
                size.Height = (int)di.Height;
            }
            if (size.Width > di.Width)
            {
                size.Width = (int)di.Width;
            }

            di.AddDirtyRect(new Int32Rect(0, 0, size.Width, size.Height));
            di.Unlock();

            DirtyFlag = false;
            IsInRenderThread = false;
        }

        /// <summary>
        /// The native call fills size with the extent it drew.
        /// </summary>
        private void RenderStep(ref SIZE size)
        {
            lock (this)
            {
                RenderScene(this.surfaceId, ref size);
            }
        }

        /// <summary>
        /// Renders off the UI thread, starting from the payload's dirty size, and hands the filled
        /// size back through e.Result.
        /// </summary>
        private void renderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var payload = (RenderPayload)e.Argument;
            SIZE size = payload.DirtyRegionSIZE;
            RenderStep(ref size);
            e.Result = size;
        }

        /// <summary>
        /// The size is stored before the lock so a scene built later uses it even when none exists
        /// now; a non-positive size keeps the current scene pointer but still re-sets it as the
        /// back buffer.
        /// </summary>
        public void Resize(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            lock (this)
            {
                if (di.IsFrontBufferAvailable && scene != IntPtr.Zero)
                {
                    if (Width > 0 && Height > 0)
                    {
                        scene = ResizeScene(surfaceId, Width, Height);
                    }
                    di.Lock();
                    di.SetBackBuffer(D3DResourceType.IDirect3DSurface9, scene);
                    di.Unlock();
                }
            }
        }

        /// <summary>
        /// Doubles are narrowed to floats in an FPOINT array and the flag becomes 1 or 0; id is the
        /// caller's line id, the one TestHit reports back.
        /// </summary>
        public void AddLine(int id, List<System.Windows.Point> linePoints, uint color, double thickness, uint dash, bool isHitTestable)
        {
            lock (this)
            {
                var points = new FPOINT[linePoints.Count];
                for (int i = 0; i < linePoints.Count; i++)
                {
                    points[i].x = (float)linePoints[i].X;
                    points[i].y = (float)linePoints[i].Y;
                }
                AddLine(this.surfaceId, id, points, points.Length, color, (float)thickness, dash, isHitTestable ? (uint)1 : 0);
            }
        }

        public void AddLine(int id, List<System.Windows.Point> linePoints, uint color, double thickness, bool isHitTestable)
        {
            // Passes uint.MaxValue as the dash value.
            AddLine(id, linePoints, color, thickness, uint.MaxValue, isHitTestable);
        }

        /// <summary>
        /// Every sub-list is added as a separate line under the same id.
        /// </summary>
        public void AddLines(int id, List<List<System.Windows.Point>> list, uint color, double thickness, uint dash, bool isHitTestable)
        {
            foreach (var point in list)
            {
                AddLine(id, point, color, thickness, dash, isHitTestable);
            }
        }

        public void AddLines(int id, List<List<System.Windows.Point>> list, uint color, double thickness, bool isHitTestable)
        {
            foreach (var point in list)
            {
                AddLine(id, point, color, thickness, uint.MaxValue, isHitTestable);
            }
        }

        public void Clear()
        {
            lock (this)
            {
                ClearScene(surfaceId);
            }
        }

        /// <summary>
        /// Asks the native side for at most 100 ids. The return is the native count, which can
        /// exceed what the list holds: a reported 130 gives 100 ids in selectedLineIds and a return
        /// of 130.
        /// </summary>
        public int TestHit(System.Windows.Point p, out List<int> selectedLineIds)
        {
            lock (this)
            {
                int testHitIdsLength = 100;
                int[] ids = new int[testHitIdsLength];
                int idsPopulated = TestHit(this.surfaceId, (int)p.X, (int)p.Y, ids, testHitIdsLength);
                System.Collections.Generic.List<int> resultIds = new System.Collections.Generic.List<int>();
                for (int i = 0; i < Math.Min(idsPopulated, testHitIdsLength); i++)
                {
                    resultIds.Add(ids[i]);
                }
                selectedLineIds = resultIds;
                return idsPopulated;
            }
        }
    }

    /// <summary>
    /// Carries the dirty size that renderWorker_DoWork starts from, plus a dispatcher.
    /// </summary>
    internal class RenderPayload
    {
        public System.Windows.Threading.Dispatcher CallingThreadDispatcher;
        public SIZE DirtyRegionSIZE;
    }
}
