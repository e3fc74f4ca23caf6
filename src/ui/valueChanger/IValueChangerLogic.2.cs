using System;

namespace Scorerol.ui.valueChanger{
    /// <summary>
    /// Edits a value-changer screen performs for velocity, tempo and one controller number.
    /// </summary>
    interface IValueChangerLogic {
        #region logics

        // 速度の変更
        void ChangeVelocity();

        // テンポの変更
        void ChangeTempo();

        // エフェクト変更
        void ChangeEffect(Int32 controlNumber);

        #endregion logics

    }
}
