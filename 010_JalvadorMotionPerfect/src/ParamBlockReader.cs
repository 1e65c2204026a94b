/*
 * Reads numeric values from the controller through its ParamBlockHandler, splitting each request
 * so that no single ParamBlockHelper holds more than MaxParams names. ReadAxesParameters fills a
 * grid of named parameters for a list of axes, working batch by batch and then axis by axis.
 * ReadVR and ReadTable expand IntRange lists into decimal index names and read VR or TABLE entries
 * into one flat array, in range order. In both paths a value that is not a number becomes NaN, and
 * any exception is written to debug output and then rethrown.
 */
using System;
using System.Collections.Generic;
using static Jalvador.CommunicationsLibrary.PRMBLK;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.SharedLibrary;
using System.Diagnostics;
using System.Globalization;

namespace Jalvador.MotionPerfect
{
    class ParamBlockReader
    {
        private Controller _controller;
        private ParamBlockHandler _handler;

        public ParamBlockReader(Controller c)
        {
            _controller = c;
            // The handler is read once here and reused for every batch, along with its MaxParams
            // limit.
            _handler = c.ParamBlockHandler;
        }

        /// <summary>
        /// Reads given parameters from given axes.
        /// 
        /// The implementation splits up the parameters into sub-lists with no more than MaxParams.
        /// </summary>
        /// <param name="axes"></param>
        /// <param name="parameters"></param>
        /// <param name="values">the size of this array will be [axes.Length, parameters.Length]</param>
        public void ReadAxesParameters(int[] axes, string[] parameters, out double[][] values, ICommunicationsContext context)
        { 
            // The result is allocated before the empty check, so it always has the shape
            // [axes.Length][parameters.Length]. It is left as zeros when either input is empty.
            values = new double[axes.Length][];
            for (int j = 0; j < values.Length; j++)
                values[j] = new double[parameters.Length];

            if (axes.Length == 0 || parameters.Length == 0) return;

            try
            {
                string[] tempParams = null;
                
                // Loop for each set of parameters
                
                // # parameter sets = size of parameters[] divided by MaxParams rounded up.
                int paramSets = (parameters.Length - 1 + _handler.MaxParams) / _handler.MaxParams;
                
                // With 25 names and MaxParams 10, paramSets is (24 + 10) / 10 = 3. That gives
                // batches starting at 0, 10 and 20, with sizes 10, 10 and 5.
                for (int iParamSet = 0; iParamSet < paramSets; iParamSet++)
                {
                    int iStart = iParamSet * _handler.MaxParams;
                    int size = parameters.Length - iStart;
                    
                    if (size > _handler.MaxParams) size = _handler.MaxParams;
                    
                    // A single batch reuses the caller's array unchanged and skips the copy.
                    // Otherwise a batch-sized array is created on the first pass and reallocated
                    // only when the size changes, as it does for the final batch of 5.
                    if (tempParams == null) tempParams = parameters;

                    if (tempParams.Length != size)  tempParams = new string[size];
                    
                    if (tempParams != parameters) Array.Copy(parameters, iStart, tempParams, 0, size);

                    // Perform the read
                    ItemsList_t itemlist = new ItemsList_t(BlockType_t.Axis, tempParams);
                    
                    using (ParamBlockHelper paramHelperAxis = new ParamBlockHelper(context, _handler, itemlist, null, null))
                    {
                        for (int iaxis = 0; iaxis < axes.Length; iaxis++)
                        {
                            int iValue = axes[iaxis];
                            // Called once per axis, before any GetValue for that axis in this
                            // batch.
                            paramHelperAxis.UpdateValues(true, iValue);

                            for (int iparam = 0; iparam < size; iparam++)
                            {
                                ParamInfo pi = paramHelperAxis.GetValue(tempParams[iparam], iValue);
                                
                                double v;
                                // A value typed as other than a number (SCALAR from a firmware
                                // block, INVALID from a legacy one) or that is not an
                                // invariant-culture number becomes NaN instead of failing.
                                if (pi.ValueType > SymbolType_t.SCALAR || !double.TryParse(pi.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                                    v = double.NaN;
                                
                                // Rows follow the position in axes, not the axis number, and
                                // columns follow the name's original index. With axes {3, 5} and
                                // MaxParams 10, the third name of the second batch for axis 5
                                // lands in values[1][12].
                                values[iaxis][iStart + iparam] = v;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
                // throw; keeps the original stack trace after the debug log.
                throw;
            }
        }

        /// <summary>
        /// Will throw if fails
        /// </summary>
        /// <param name="list"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        internal void ReadVR(List<IntRange> list, out double[] values, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            ReadValues(list, BlockType_t.VR, out values, context);
        }

        internal void ReadTable(List<IntRange> list, out double[] values, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            ReadValues(list, BlockType_t.TABLE, out values, context);
        }

        private void ReadValues(List<IntRange> list, BlockType_t oftype, out double[] values, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            // Count the values of all the ranges
            int parameters = 0;
            // Ranges are counted as given, so overlapping or repeated ranges are read and stored
            // once for each occurrence.
            foreach (IntRange ir in list) parameters += ir.Count;

            values = new double[parameters];
            if (parameters == 0) return;

            try
            {
                string[] tempParams = null;
                int iStart = 0;
                int count = 0;
                
                // Loop for each set of parameters
                foreach (IntRange ir in list)
                {
                    for (int iParam = 0; iParam < ir.Count; iParam++)
                    {
                        // A new batch starts whenever count is 0, sized by the values still to
                        // read, up to MaxParams. Ranges 0-2 and 10-13 with MaxParams 5 give the
                        // batches "0,1,2,10,11" and "12,13", so one batch can span several ranges.
                        if (count == 0)
                        {
                            int size = parameters - iStart;
                            if (size > _handler.MaxParams) size = _handler.MaxParams;
                            if (tempParams == null)
                                tempParams = new string[size];
                            if (tempParams.Length != size)
                                tempParams = new string[size];
                        }

                        tempParams[count++] = (ir.Start + iParam).ToString();

                        if (count == tempParams.Length)
                        {
                            // Perform the read
                            ItemsList_t itemlist = new ItemsList_t(oftype, tempParams);
                            using (ParamBlockHelper paramHelperAxis = new ParamBlockHelper(context, _handler, itemlist, null, null))
                            {
                                // -1 is passed to GetValue in the place where the axis reader
                                // passes an axis number.
                                int axis = -1;
                                paramHelperAxis.UpdateValues(true);
                                for (int iparam = 0; iparam < tempParams.Length; iparam++)
                                {
                                    ParamInfo pi = paramHelperAxis.GetValue(tempParams[iparam], axis);
                                    // TryParse writes straight into the output slot; if it fails,
                                    // that slot is overwritten with NaN.
                                    if (pi.ValueType > SymbolType_t.SCALAR || !double.TryParse(pi.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out values[iStart + iparam]))
                                        values[iStart + iparam] = double.NaN;
                                }
                                // Advancing iStart and clearing count makes the next index open a
                                // fresh batch.
                                iStart += tempParams.Length;
                                count = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
                throw;
            }
        }
    }
}
