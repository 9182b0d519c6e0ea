using System;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Thin plate spline interpolation helpers.
	/// </summary>
	public static class SplineHelper
	{
		/// <summary>
		/// Solve a set of equations with the gauss elimination method.
		/// http://ch.mathworks.com/access/helpdesk/help/techdoc/ref/mldivide.html
		/// Matlab: x = A\B.
		/// </summary>
		/// <param name="matrix">System matrix.</param>
		/// <param name="targets">Target vectors; they receive the solutions.</param>
		public static void GaussSolve(double[,] matrix, params double[][] targets)
		{
			// Gauss-Jordan elimination in place with partial pivoting. Both matrix and every
			// target array are overwritten, and each target must have at least rows entries. The
			// matrix must be square.
			int currentRow = 0;
			int currentCol = 0;
			int rows = matrix.GetLength(0);

			// if we can't trangulate to the last column
			// then a solution can't be found
			while(currentRow < rows && currentCol < rows)
			{
				// find the row with the maximum first value
				// hopefully this column will act as our pivot
				int maxRow = currentRow;
				// The row with the largest magnitude in this column is chosen as pivot to limit
				// rounding error.
				for(int i = currentRow + 1; i < rows; i++)
					if(Math.Abs(matrix[i, currentCol]) > Math.Abs(matrix[maxRow, currentCol]))
						maxRow = i;

				// also check to ensure that this column actually has data
				// thus we are trianglating this col starting at a row after the current
				// because this column has already been worked
				if(matrix[maxRow, currentCol] != 0)
				{
					// if this is the maximum row found, 
					// swap maxRow with current row
					// if not we can pivot using this column
					if(currentRow != maxRow)
					{
						// multiple targets might exist
						for(int i = 0; i < targets.Length; i++)
						{
							// swap the current and the max rows for their target values
							double t = targets[i][currentRow];
							// Targets are swapped together with the matrix rows so that each
							// equation stays paired with its right-hand side.
							targets[i][currentRow] = targets[i][maxRow];
							targets[i][maxRow] = t;
						}

						for(int i = 0; i < rows; i++)
						{
							// swap the current and the max row matrix values
							double swap_value = matrix[currentRow, i];
							matrix[currentRow, i] = matrix[maxRow, i];
							matrix[maxRow, i] = swap_value;
						}
					}

					// store this value to be used in dividing the rest of the column
					double divider = matrix[currentRow, currentCol];

					// divide all the targets for this row
					// to make sure the diagonal value is equal 1
					for(int i = 0; i < targets.Length; i++)
					{
						// The pivot is divided out of the targets first, while divider still holds
						// the value from before normalizing.
						targets[i][currentRow] /= divider;
					}

					// also divide all the matrix values
					// again to make the col values into an identity matrix
					for(int i = 0; i < rows; i++)
						matrix[currentRow, i] /= divider;

					// now diminish all rows after this by removing this col
					// thus if afterwards we would have 2 or more unknowns in a row
					// triangulation fails because there are not enough
					// equations to solve everything
					for(int i = currentRow + 1; i < rows; i++)
					{
						// get factor to diminish this row by and multiply the targets
						// in the same row by it too
						double factor = matrix[i, currentCol];
						// Each lower row is reduced by the normalized pivot row, which zeroes its
						// entry in this column.
						for(int j = 0; j < targets.Length; j++)
							targets[j][i] -= factor * targets[j][currentRow];

						// mult all cols in the row to diminish them
						for(int j = 0; j < rows; j++)
							matrix[i, j] -= factor * matrix[currentRow, j];
					}

					// If a column has no nonzero pivot, only the column advances. The system is
					// then singular and the back substitution gives no valid solution.
					currentRow++;
				}
				// we are to the next col
				currentCol++;
			}

			// start from the last targets now that the first are trianglated
			currentRow = rows - 1;

			// Back substitution. The diagonal is 1, so each solved value is subtracted from the
			// rows above it.
			while(currentRow >= 1)
			{
				for(int i = currentRow - 1; i >= 0; i--)
				{
					// subtract the targets' multiplied values to diminish this row
					for(int j = 0; j < targets.Length; j++)
						targets[j][i] -= matrix[i, currentRow] * targets[j][currentRow];

					// don't subtract from the matrix since we are going backwards
					matrix[i, currentRow] = 0;
				}

				currentRow--;
			}
		}

		/// <summary>
		/// Thin plate spline kernel. d is the squared distance, so d*ln(d) equals 2*r^2*ln(r). For
		/// example, r = 2 gives d = 4 and 4*ln 4 ≈ 5.545.
		/// </summary>
		public static double U(System.Drawing.PointF p, System.Drawing.PointF q)
		{
			double dx = p.X - q.X;
			double dy = p.Y - q.Y;
			double d = (dx * dx + dy * dy);
			// The limit at r = 0 is 0, and this also avoids ln(0) = -infinity.
			if(d == 0)
				return 0;
			return d * Math.Log(d);
		}

		/// <summary>
		/// The same kernel for a PointD position. It must stay identical to the PointF version, or
		/// the two CalcValue overloads disagree.
		/// </summary>
		public static double U(PointD p, System.Drawing.PointF q)
		{
			double dx = p.X - q.X;
			double dy = p.Y - q.Y;
			double d = (dx * dx + dy * dy);
			if(d == 0)
				return 0;
			return d * Math.Log(d);
		}

		/// <summary>
		/// Builds the (n+3)x(n+3) spline system [K P; P^T 0], where K holds U between knots and P
		/// has rows (1, x, y). The result holds n weights followed by the affine terms a0, ax and
		/// ay. At least three knots that are not collinear are needed for the system to be
		/// solvable.
		/// </summary>
		public static double[] CalcFactors(System.Drawing.PointF[] knots, double[] values)
		{
			double[,] matrix = new double[knots.Length + 3, knots.Length + 3];
			double[] targets = new double[knots.Length + 3];
			for(int i = 0; i < knots.Length; ++i)
			{
				// The diagonal stays 0, because U of a knot with itself is 0. This means the
				// surface passes exactly through the values.
				for(int j = i + 1; j < knots.Length; ++j)
				{
					matrix[i, j] = matrix[j, i] = U(knots[i], knots[j]);
				}
				// These border rows force the weights to sum to zero against 1, x and y, which
				// keeps the affine part separate.
				matrix[i, knots.Length] = matrix[knots.Length, i] = 1.0f;
				matrix[i, knots.Length + 1] = matrix[knots.Length + 1, i] = knots[i].X;
				matrix[i, knots.Length + 2] = matrix[knots.Length + 2, i] = knots[i].Y;
				// The last three targets stay 0, which belongs to that side condition.
				targets[i] = values[i];
			}
			GaussSolve(matrix, targets);
			return targets;
		}

		public static double CalcValue(System.Drawing.PointF position, System.Drawing.PointF[] knots, double[] factors)
		{
			// Factors must come from CalcFactors using the same knots in the same order. The
			// affine part is a0 + ax*x + ay*y, and each knot adds its weighted U term.
			double value = factors[knots.Length] + factors[knots.Length + 1] * position.X + factors[knots.Length + 2] * position.Y;
			for(int i = 0; i < knots.Length; ++i)
			{
				value += factors[i] * U(position, knots[i]);
			}
			return value;
		}

		public static double CalcValue(PointD position, System.Drawing.PointF[] knots, double[] factors)
		{
			double value = factors[knots.Length] + factors[knots.Length + 1] * position.X + factors[knots.Length + 2] * position.Y;
			for(int i = 0; i < knots.Length; ++i)
			{
				value += factors[i] * U(position, knots[i]);
			}
			return value;
		}
	}
}
