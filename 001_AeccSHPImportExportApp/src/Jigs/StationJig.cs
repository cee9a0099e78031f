// Disable warning CS4014: Because this call is not awaited, execution of the current method continues before the call is completed
#pragma warning disable 4014
using System;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.Civil.DatabaseServices;

using static Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AeccSHPImportExportApp.Jigs
{
    public class StationJig:EntityJig
	{
		private Point3d mOnAlignPoint { get; set; }
		private Point3d mUserPoint { get; set; }
		private Alignment _align { get; set; }
		private string _prompt { get; set; }
		private DynamicDimensionDataCollection dddCollection = new DynamicDimensionDataCollection();
		private Matrix3d UCS
		{
			get
			{
				return DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
			}
		}
		public Line Entity
		{
			get
			{
				return base.Entity as Line;
			}
		}
		/// <summary>
		/// Sets database defaults on the line and moves it into the current UCS. It then builds one
		/// aligned dimension in the same UCS and stores it as the only entry of dddCollection.
		/// Focal and Editable are off, so the dimension is drawn but cannot take typed input.
		/// </summary>
		public StationJig(Line ent,Alignment align,string prmpt) : base(ent)
		{
			_align = align;
			_prompt = prmpt;
			Entity.SetDatabaseDefaults();
			Entity.TransformBy(this.UCS);
			Dimension d = new AlignedDimension();
			{
				d.SetDatabaseDefaults();
				d.TransformBy(this.UCS);
				dddCollection.Add(new DynamicDimensionData(d, true, true));
				dddCollection[0].Focal = false;
				dddCollection[0].Editable = false;
			}



		}

		/// <summary>
		/// Rubber-bands from Entity.StartPoint. AcceptOtherInputString lets typed text come back as
		/// PromptStatus.Other rather than an error, and Jig loops on that status.
		/// </summary>
		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			if (prompts == null) return SamplerStatus.Cancel;
			var jigOpts = new JigPromptPointOptions(_prompt);
			jigOpts.BasePoint = Entity.StartPoint;
			
			jigOpts.UseBasePoint = true;
			jigOpts.UserInputControls = UserInputControls.AcceptOtherInputString;
			var res = prompts.AcquirePoint(jigOpts);

			// Both Cancel and Error end the drag as a cancel. Any other status falls through to
			// the point comparison.
			if (res.Status == PromptStatus.Cancel) return SamplerStatus.Cancel;
			if (res.Status == PromptStatus.Error) return SamplerStatus.Cancel;
			// NoChange when the cursor has not moved since the last sample, so the jig skips a
			// redraw. Any new point is stored in mUserPoint and reported as OK.
			if (res.Value.Equals(mUserPoint))
			{
				return SamplerStatus.NoChange;
			}

            else
			{
				mUserPoint = res.Value;
				return SamplerStatus.OK;
			}
		}
		protected override DynamicDimensionDataCollection
		  GetDynamicDimensionData(double dimScale)
		{
			// The base result is discarded; the jig always shows its own single-entry collection.
			base.GetDynamicDimensionData(dimScale);
			return dddCollection;
		}
		/// <summary>
		/// Builds a fresh Line and drags it with the prompt. It re-drags while the result is a
		/// keyword or typed text, then returns the jig's line whatever the final status was. If
		/// anything throws, the line is disposed and null is returned, so callers must handle null.
		/// </summary>
		public static Line Jig(Alignment align,string prmpt)
		{
			StationJig myJig = null;
			try
			{
				var ed = DocumentManager.MdiActiveDocument.Editor;
				myJig = new StationJig(new Line(), align, prmpt);
				PromptResult res;
				do
				{
					res = ed.Drag(myJig);
				}
				while (res.Status == PromptStatus.Keyword ||
				  res.Status == PromptStatus.Other);
				return myJig.Entity;
			}
			catch
			{
				if (myJig != null && myJig.Entity != null)
				{
					myJig.Entity.Dispose();
				}
				return null;
			}
		}
	}
}
