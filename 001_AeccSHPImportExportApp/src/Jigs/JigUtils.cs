using System;
using Autodesk.AutoCAD.Geometry;

namespace AeccSHPImportExportApp.Jigs
{
    public class JigUtils
	{
		/// <summary>
		/// The x == 0 branches avoid dividing by zero. When both are zero the result is 0.
		/// </summary>
		public static double Atan(double y,double x)
		{
			if (x > 0.0)
				   {
					return Math.Atan(y / x);
				   }

				   if (x < 0.0)
				   {
					return Math.Atan(y / x) - Math.PI;
				   }

				   //x = 0.0
				   if (y > 0.0)
				   {
					return Math.PI / 2;
				   }

				   if (y < 0.0)
				   {
					return -Math.PI / 2;
				   }

				   //x = y = 0
				   return 0.0;
			

		}
		/// <summary>
		/// Angle from start to end, measured from xdir about the UCS z-axis. Halving scales x and y
		/// alike, so theta doesn't change. Example: (0,0,0) to (2,2,0) with xdir X and identity UCS
		/// gives v=(1,1,0), x=1, y=1, theta=π/4.
		/// </summary>
		public static double ComputeAngle(Point3d startPoint, Point3d endPoint, Vector3d xdir, Matrix3d ucs)
		{
			// Compute half of the vector from startPoint to endPoint
						var v = new Vector3d(
							(endPoint.X - startPoint.X) / 2,
							(endPoint.Y - startPoint.Y) / 2,
							(endPoint.Z - startPoint.Z) / 2);

						// Project V along x-axis
						var x = v.DotProduct(xdir);

						// Compute the rotation about z-axis
						var zaxis = Vector3d.ZAxis;
						zaxis = zaxis.TransformBy(ucs);
						var y = v.DotProduct(zaxis.CrossProduct(xdir));

						var theta = JigUtils.Atan(y, x);
			return theta;

		}
	}
}
