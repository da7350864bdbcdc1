/*
 * Reports the current user as the account name this process runs under, through
 * Environment.UserName.
 */
using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable.Common.Concrete;

public class SysUserInfoFactory(ISystemInfo systemInfo, IQuaneroProcessHelper processHelper)
{
    public ISysUserInfo Create() => new SysUserInfo();
}

public class SysUserInfo : ISysUserInfo
{
    public string CurrentUserName => Environment.UserName;
}
