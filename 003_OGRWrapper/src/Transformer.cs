namespace OGRWrapper
{
	/// <summary>
	/// Summary description for Transformer.
	/// </summary>
	public class Transformer
	{
		//OGR Coordinate Transformation object 
		private OSGeo.OSR.CoordinateTransformation ctTransform;

		//constructor
		public Transformer(Projection src, Projection dest)
		{
			//check source and destination projections are initialised
			if (!src.Initialized)
				throw new NotInitializedException("Source Projection has not been initialised");
			// Both projections must hold a spatial reference, because an uninitialised Projection
			// may carry a null OGRProjection that the transformation cannot use.
			if (!dest.Initialized)
				throw new NotInitializedException("Destination Projection has not been initialised");

			//create the OGR Transformation; the binding throws when it cannot be built
			try
			{
				ctTransform = new OSGeo.OSR.CoordinateTransformation(src.OGRProjection, dest.OGRProjection);
			}
			catch
			{
				ctTransform = null;
			}
			// A transformation that cannot be built is reported here rather than on the first
			// Transform call.
			if (ctTransform == null)
				throw new TransformNotPossibleException("Could not create transformation - is it possible?");
		}


		//empty constructor
		private Transformer() 
		{
			ctTransform = null;
		}

		public void Transform(double srcLng, double srcLat, out double destLng, out double destLat) 
		{
			//check transformation object has been initialised
			if (ctTransform == null) 
			{
				throw new NotInitializedException("Transformation has not been initialized");
			}

			//do the transform
			try 
			{
				// actual transform
				double[] arrOut = new double[3];
				// The point is transformed with a height of zero and the result is read from the
				// three-element output array; the height that comes back is dropped.
				ctTransform.TransformPoint(arrOut, srcLng, srcLat, 0.0);
				destLng = arrOut[0];
				destLat = arrOut[1];

			} 
			catch 
			{
				// Any failure inside the transform is rethrown as TransformException, so callers
				// catch one type whatever the binding threw.
				throw new TransformException("Could not transform this coordinate");
			}
		}
	}
}
