/*
 * Keeps a transform matrix and a set of GDI+ rendering settings for one Graphics object, with
 * push/pop stacks so nested drawing code can change settings and put them back. Matrix edits only
 * set a modified flag; the matrix is written to the device lazily, the next time the Graphics
 * property is read. Interpolation, compositing, smoothing, text hint and clip settings are written
 * to the device at once on push and restored on pop, and both calls do nothing when no Graphics is
 * held. Each pop must pair with an earlier push of the same kind, or the stack is null or empty
 * and the call throws.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics {	using System.Drawing;
	using System.Collections;
	using System.Drawing.Drawing2D;
	using System.Drawing.Text;

	public class GraphicsState {
		
		Graphics graphics;
		
		/// <summary>
		/// Current transform; PushMatrix swaps in a clone, so later edits never touch the saved
		/// copy on the stack.
		/// </summary>
		Matrix2D		mtx;

		Stack mtxStack;
		Stack interpStack;
		Stack smoothingStack;
		Stack compositeStack;
		Stack textHintStack;
		Stack clipStack;
		/// <summary>
		/// Set when the matrix changes or a pop restores a different matrix; cleared once the
		/// Graphics getter has written the matrix out.
		/// </summary>
		bool modified = false;
		double pixelAspect = 1.0;

		public GraphicsState(Graphics g) {
			this.graphics = g;
			// Starts from the device's current transform so drawing begins in the same space the
			// caller set up.
			this.mtx = g==null? new Matrix2D(): new Matrix2D(g.Transform.Elements);
			mtx.Changed	+= new Matrix2D.ChangeHandler(mtx_Changed);
			// Each default is pushed rather than assigned, so the device's previous setting sits
			// on the stack and can be popped back; PushMatrix saves the starting matrix the same
			// way.
			PushSmoothingMode(System.Drawing.Drawing2D.SmoothingMode.AntiAlias);
			PushTextRenderingHint(System.Drawing.Text.TextRenderingHint.AntiAlias);
			PushCompositingMode(CompositingMode.SourceOver);
			PushMatrix();
		}
		
		public GraphicsState(Matrix2D mtx) {
			graphics = null;
			this.mtx = new Matrix2D(mtx);
		}
		
		public GraphicsState() {
			graphics = null;
			mtx = new Matrix2D();
		}

		public Graphics Graphics {
			get {
				// Writing the transform only here folds many matrix edits into a single device
				// update.
				if(modified) {
					if(graphics != null ) {
						setGraphicsTransformSafe(mtx);					
					}
					modified = false;
				}
				return graphics;
			}
		}

		public bool ModifiedState {
			get { return modified; }
		}

		public void PushMatrix() {
			if(mtxStack == null) {
				mtxStack = new Stack();
			}
			mtxStack.Push(mtx);
			// The pushed object becomes the saved state and the clone becomes the one that is
			// edited.
			mtx = mtx.Clone();
		}

		public void PushMatrix(Matrix2D mtx, bool replace = false) {
			PushMatrix();

			// With replace the new top is set to the given matrix outright; otherwise it is
			// multiplied in, skipping an identity matrix since it would change nothing.
			if(replace) {
				Matrix.Set(mtx);
			} else {
				if(!mtx.IsIdentity) {
					Matrix.Multiply(mtx);
				}
			}
 		}

		public void PopMatrix() {
			Matrix2D old = mtx;
			mtx = (Matrix2D) mtxStack.Pop();
			// The device is flagged only when the restored matrix differs, so a push/pop pair with
			// no net change costs no device update.
			if(!old.IsEqual(mtx)) {
				modified = true;
			}
		}


		public Matrix2D Matrix {
			get {return mtx;}
		}

		public void PushInterpolationMode(InterpolationMode mode) {
			if(graphics != null) {
				if(interpStack == null) {
					interpStack = new Stack();
				}
				interpStack.Push(graphics.InterpolationMode);
				graphics.InterpolationMode = mode;
			}
		}

		public void PopInterpolationMode() {
			if(graphics != null) {
				graphics.InterpolationMode = (InterpolationMode) interpStack.Pop();
			}
		}

		public void PushCompositingMode(CompositingMode mode) {
			if(graphics != null) {
				if(compositeStack == null) {
					compositeStack = new Stack();
				}
				compositeStack.Push(graphics.CompositingMode);
				graphics.CompositingMode = mode;
			}
		}

		public void PopCompositingMode() {
			if(graphics != null) {
				graphics.CompositingMode = (CompositingMode) compositeStack.Pop();
			}
		}

		public void PushSmoothingMode(SmoothingMode mode) {
			if(graphics != null) {
				if(smoothingStack == null) {
					smoothingStack = new Stack();
				}
				smoothingStack.Push(graphics.SmoothingMode);
				graphics.SmoothingMode = mode;
			}
		}

		public void PopSmoothingMode() {
			if(graphics != null) {
				graphics.SmoothingMode = (SmoothingMode) smoothingStack.Pop();
			}
		}

		public void PushTextRenderingHint(TextRenderingHint hint) {
			if(graphics != null) {
				if(textHintStack == null) {
					textHintStack = new Stack();
				}
				textHintStack.Push(graphics.TextRenderingHint);
				graphics.TextRenderingHint = hint;
			}
		}

		public void PopTextRenderingHint() {
			if(graphics != null) {
				graphics.TextRenderingHint = (TextRenderingHint) textHintStack.Pop();
			}
		}

		public void PushClipRegion() {
			if(graphics != null) {
				if(clipStack == null) {
					clipStack = new Stack();
				}
				// Reading through the Graphics property first writes any pending matrix, so the
				// clip is saved under the transform in effect; the device then works on a copy and
				// the saved region stays unchanged.
				clipStack.Push(Graphics.Clip);
				graphics.Clip = Graphics.Clip.Clone();
			}
		}

		public void PopClipRegion() {
			if(graphics != null) {
				Graphics.Clip = (Region) clipStack.Pop();
			}
		}

		public double PixelAspect {
			get {return pixelAspect;}
			set {pixelAspect = value;}
		}

		void mtx_Changed() {
			modified = true;
		}

		void setGraphicsTransformSafe(Matrix2D mtx) {
			System.Drawing.Drawing2D.Matrix matrix = mtx.CreateStandardMatrix();
			// A singular matrix, such as a zero scale, is swapped for a 0.0001 scale, so the
			// device always gets an invertible transform that shrinks drawing to almost nothing.
			if(!matrix.IsInvertible) {
				matrix.Reset();
				matrix.Scale(.0001f, .0001f);
			}
			graphics.Transform = matrix;
		}
	}
	
}
