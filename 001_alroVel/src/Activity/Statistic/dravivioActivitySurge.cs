/*
 * Counts power surges within one band [From, To) as samples arrive. A run of at least three
 * consecutive in-band samples is counted when it ends. After that, no new run can start until the
 * value falls to From minus the margin _coe. The run length and the drop-search flag persist
 * between Refresh calls, so a surge can span chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Activity.Statistic
{
    public class dravivioActivitySurge : dravivioActivityStatisticItem
    {
        private dravivioAttribute _attribute;

        private float _from, _to;
        private float _coe = 0.1f;

        private bool _isLookingForDrop = false;

        private double _lastAtrVal = 0;
        private int _surgesCount = 0;
        private int _surgePiecesCount = 0;

        public dravivioActivitySurge() {}

        public float From { get { return _from; } set { _from = value; } }
        public float To { get { return _to; } set { _to = value; } }
        public dravivioAttribute Attribute { get { return _attribute; } set { _attribute = value; } }

        public int SurgesCount { get { return _surgesCount; } set { _surgesCount = value; } }

        public override void Refresh(float[] newData, bool final)
        {
            for (int i = 0; i < newData.Length; i++ )
            {
                double val = (double)newData[i];

                if(!_isLookingForDrop && val >= this._from && val < this._to)
                {
                    this._surgePiecesCount++;

                    this._lastAtrVal = val;
                }
                else if (_isLookingForDrop && (val + _coe) <= _from)  //_isLookingForDrop == true
                {
                    _isLookingForDrop = false;
                }
                else if(!_isLookingForDrop)
                {
                    if(_surgePiecesCount >= 3)         //don't count surges with less than 3 sec
                    {
                        //surge level
                        _surgesCount++;
                        _isLookingForDrop = true;
                        // The out-of-band sample that ended the surge is reprocessed in
                        // drop-search state, so it can end the search at once. For example, with
                        // From at 280, the samples 300, 310, 320, 250 count one surge, and since
                        // 250.1 ≤ 280 a new surge is allowed right away. Had the last value been
                        // 500, above the band, the search would continue.
                        i--;
                    }
                  

                    _surgePiecesCount = 0;
                    _lastAtrVal = 0;
                }
            }

            // A run still open at the end of the data is counted only on the final call. Otherwise
            // it carries over to the next Refresh.
            if(_surgePiecesCount >= 3)           //zapnuli jsme na posledni pieces!!! 
            {
                //zjisteni zda to dosahlo leveloveho surge (tj. nepojede nam dale ;)
                if(final)
                    _surgesCount++;
            }
        }

        /// <summary>
        /// max becomes the upper bound To and min the lower bound From. The whole series is
        /// processed at once.
        /// </summary>
        public dravivioActivitySurge(dravivioAttribute attribute, IEnumerable<float> timeSeries, float max, float min, bool final, float coe = 0.1f) 
        {
            this._coe = coe;
            this._from = min;
            this._to = max;
            this._attribute = attribute;

            this.Refresh(timeSeries.ToArray(), final);
        }
    }
}
