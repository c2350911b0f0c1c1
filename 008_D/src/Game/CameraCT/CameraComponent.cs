using System;

namespace Game.CameraCT
{
    /// <summary>
    /// 摄像机类型
    /// </summary>
    public enum ECameraType
    {
        None = 0,
        TrackCam,       //摄像机跟踪某个目标
        AnimCam,        //摄像机动画
        SmoothCam,
        /// <summary>
        /// Alias with the same value as AnimCam (2), so a switch cannot have cases for both.
        /// </summary>
        CAM_PLAYER_ANIM = AnimCam,
    }

    /// <summary>
    /// 摄像机跟踪类型
    /// </summary>
    public enum TrackLerpType
    {
        Lerp,           //摄像机横向移动
        /// <summary>
        /// Alias of Lerp (0). SLerp continues from it and is 1, Berizer is 2.
        /// </summary>
        eLerpTypeLinear = Lerp,
        SLerp,          //摄像机弧线移动
        Berizer         //摄像机3次贝赛尔曲线移动
    }

    /// <summary>
    /// 表现力类型
    /// </summary>
    public enum EPriority
    {
        /// <summary>
        /// A higher value means a higher priority.
        /// </summary>
        High = 2,
        Normal = 1,
        Low = 0,
    }

    /// <summary>
    /// 摄像机参数枚举类型
    /// </summary>
    public enum TargetEnum
    {
        Height,
        Distance,
        PanX,
        PanY,
        Pivot,
    }

    public enum MouseCodeEnum
    {
        None,
        ScrollWheel,
        X,
        Y,
    }

    /// <summary>
    /// 摄像机组件接口
    /// </summary>
    public interface ICameraComponent
    {
        /// <summary>
        /// 停止
        /// </summary>
        void Stop();

        /// <summary>
        /// 继续
        /// </summary>
        void Resume();

        /// <summary>
        /// 暂停
        /// </summary>
        void Suspend();

        /// <summary>
        /// 是否运行
        /// </summary>
        bool Running { get; }

        /// <summary>
        /// 优先级
        /// </summary>
        Int32 Priority { get; }

        /// <summary>
        /// 类型
        /// </summary>
        ECameraType GetCameraType();

        /// <summary>
        /// 更新摄像机
        /// </summary>
        void UpdateCamera();
    }
}
