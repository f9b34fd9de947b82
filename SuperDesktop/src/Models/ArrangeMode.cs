namespace SuperDesktop.Models;

/// <summary>
/// 旧版整理模式，以数字存于 ConfigInfo.ArrangeMode；没有保存皮肤对象时据此选皮肤，保存时由皮肤写回。
/// </summary>
public enum ArrangeMode
{
    原始桌面 = 0,
    快捷功能皮肤 = 1,
    极简主义皮肤 = 2,
    原始布局皮肤 = 3,
    默认皮肤 = 4,
    高效办公皮肤 = 5,
}
