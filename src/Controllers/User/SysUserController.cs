/*
 * Exposes the system user API under the sys-user route: login and password checks, the signed-in
 * user's profile and permissions, self-service updates, and administrative create, edit, password
 * reset and lookup. Handlers load SysUser entities through the repository query and change them
 * through entity methods such as ChangePassword. They then record the change with SysAppLogger and
 * commit the unit of work. Self-service endpoints take the user from ICurrentUserProvider rather
 * than from request input. Profile and avatar updates call SysUserQuery.RemoveCache after
 * committing, and GetProfile reads the user through that same query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Sysato.Module.Sys.Query;
using Sysato.AspNetCore.TableImporting;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Api.Controllers.User.Forms;
using System.ComponentModel.DataAnnotations;
using Sysato.Module.Sys.Api.Resources;
using Moonlit.Data;
using Sysato.SelectOptions;
using Sysato.Module.Sys.Api.Controllers.User.Dto;

namespace Sysato.Module.Sys.Api.Controllers.User;

[ResourceAuthorize]
[SysatoApi("sys-user")]
[Resource("sys-user")]
[Display(Name = "用户")]
[DefaultHttpPost]
public class SysUserController
{
    private readonly ISysAppRepository<SysUser> _sysUserRepo;

    private readonly SysUserQuery _sysUserQuery;

    private readonly SysRoleQuery _sysRoleQuery;

    private readonly SysUserAuthQuery _authQuery;

    private readonly IUnitOfWork _unitOfWork;

    private readonly SysAppLogger _sysAppLogger;

    private readonly ICurrentUserProvider _currentUserProvider;

    public SysUserController(ISysAppRepository<SysUser> sysUserRepo, SysUserQuery sysUserQuery, SysRoleQuery sysRoleQuery, SysUserAuthQuery authQuery,
        IUnitOfWork unitOfWork,
        SysAppLogger sysAppLogger,
        ICurrentUserProvider currentUserProvider
            )
    {
        _sysUserRepo = sysUserRepo;
        _sysUserQuery = sysUserQuery;
        _sysRoleQuery = sysRoleQuery;
        _authQuery = authQuery;
        _unitOfWork = unitOfWork;
        _sysAppLogger = sysAppLogger;
        _currentUserProvider = currentUserProvider;
    }

    /// <summary>
    /// Order of checks: the captcha is validated first, then an empty password is rejected, then
    /// the user is looked up by exact name and the stored hash is compared. An unknown user and a
    /// wrong password raise different messages. LoginResult.Success receives the id as both user id
    /// and user name, plus the fixed role admin, and these values then go to GenerateToken.
    /// </summary>
    [AllowAnonymous]
    [Route("login")]
    public async Task<object> Login(LoginByUserNameInput byUserNameInput,
        [FromServices] JwtHelper jwtHelper,
        [FromServices] CaptchaVerifyServiceFactory captchaVerifyServiceFactory)
    {
        // Get selects the verifier by CaptchaName; a failed captcha stops the login before any
        // user lookup.
        var isValid = await captchaVerifyServiceFactory.Get(byUserNameInput.CaptchaName).ValidateCaptcha(byUserNameInput.CaptchaKey, byUserNameInput.CaptchaValue, true);

        if (!isValid)
        {
            throw new MoonlitValidationException("验证码不正确");
        }
        if (string.IsNullOrEmpty(byUserNameInput.Password))
        {
            throw new MoonlitValidationException("密码不能为空");
        }

        var user = _sysUserRepo.GetQuery().FirstOrDefault(x => x.Name == byUserNameInput.UserName);
        if (user == null)
        {
            throw new MoonlitValidationException("登录失败, 用户名或密码不正确!");
        }

        // HashPassword is an instance method, so hashing runs on the loaded user before the result
        // is compared with that user's stored Password.
        if (user.HashPassword(byUserNameInput.Password) != user.Password)
        {
            throw new MoonlitValidationException("登录失败，密码错误");
        }

        var result = LoginResult.Success(user.Id, user.Id.ToString(), "admin", null, "SysUser");
        if (result == null)
        {
            throw new MoonlitValidationException("用户名或密码错误");
        }

        await _unitOfWork.CommitAsync();
        return new
        {
            accessToken = jwtHelper.GenerateToken(result.UserId.ToString(), result.UserName, result.Role).AccessToken
        };
    }

    /// <summary>
    /// Checks a password for the signed-in user and returns true only on a match; every failure is
    /// reported as a validation exception rather than as false.
    /// </summary>
    [Route("ValidateCurrentPassword")]
    [Authorize]
    public async Task<bool> ValidateCurrentPassword(SysUserValidateCurrentPasswordInput byUserNameInput,
        [FromServices] JwtHelper jwtHelper)
    {
        var currentUserId = _currentUserProvider.GetCurrentUser().Id;
        if (string.IsNullOrEmpty(byUserNameInput.Password))
        {
            throw new MoonlitValidationException("密码不能为空");
        }

        var user = _sysUserRepo.GetQuery().FirstOrDefault(x => x.Id == currentUserId);
        if (user == null)
        {
            throw new MoonlitValidationException("无法获取当前用户信息!");
        }

        if (user.HashPassword(byUserNameInput.Password) != user.Password)
        {
            throw new MoonlitValidationException("密码错误");
        }

        return true;
    }

    [AllowAnonymous]
    [Route("logout")]
    public void Logout()
    {
    }


    /// <summary>
    /// User id 1 gets the wildcard permission * instead of a lookup; every other user gets the list
    /// from SysUserAuthQuery. Roles holds the single code of the user's role, while email and
    /// status are fixed values.
    /// </summary>
    [Route("get-profile")]
    [Authorize]
    public async Task<object> GetProfile()
    {
        var userId = _currentUserProvider.GetCurrentUser().Id;
        var user = await _sysUserQuery.GetSysUser(userId);
        var role = await _sysRoleQuery.GetSysRole(user.RoleId);
        IList<string> permissions;
        if (userId == 1)
        {
            permissions = new string[] { "*" };
        }
        else
        {
            permissions = await _authQuery.GetPermissionsByUserId(userId);
        }
        return new
        {
            permissions,
            roles = new List<string>() { role.Code },
            user = new {
                username = user.Name,
                nickName = user.RealName,
                phonenumber = user.Phone,
                email = "",
                status = "1",
                avatarPath = user.Avatar,
            },
        };
    }

    /// <summary>
    /// Passes the id straight to SysUserAuthQuery; AllowAnonymous lets it be called without a
    /// token.
    /// </summary>
    [Route("GetPermissionsByUserId")]
    [Display(Name = "获取指定用户权限")]
    [AllowAnonymous]
    public async Task<IList<string>> GetPermissionsByUserId(long id)
    {
        return await _authQuery.GetPermissionsByUserId(id);
    }

    /// <summary>
    /// Returns the same shape as GetProfile, but reads the user directly from the repository rather
    /// than through SysUserQuery. It always reports the role admin and has no wildcard case for
    /// user 1.
    /// </summary>
    [Route("get-info")]
    [Authorize]
    public async Task<object> GetInfo()
    {
        var userId = _currentUserProvider.GetCurrentUser().Id;
        var user = _sysUserRepo.GetQuery().ById(userId);
        return new
        {
            permissions = await _authQuery.GetPermissionsByUserId(user.Id),
            roles = new List<string>() { "admin" },
            user = new
            {
                username = user.Name,
                nickName = user.RealName,
                phonenumber = user.Phone,
                email = "",
                status = "1",
                avatarPath = user.Avatar,
            },
        };
    }

    /// <summary>
    /// Only phone and nick name change. The cache entry is removed only after CommitAsync returns,
    /// so a failed commit leaves the cached user untouched.
    /// </summary>
    [Route("UpdateProfile")]
    [Display(Name = "修改用户资料")]
    [Authorize]
    public async Task UpdateProfile([FromBody] UpdateProfileInput input)
    {
        var user = _sysUserRepo.GetQuery().ById(_currentUserProvider.GetCurrentUser().Id);
        user.Phone = input.PhoneNumber;
        user.NickName = input.NickName;
        _sysAppLogger.Log(user, "更新用户资料");
        await _unitOfWork.CommitAsync();
        await _sysUserQuery.RemoveCache(user.Id);
    }

    [Route("UpdateAvatar")]
    [Display(Name = "修改用户头像")]
    [Authorize]
    public async Task UpdateAvatar([FromBody] UpdateAvatarInput input)
    {
        var user = _sysUserRepo.GetQuery().ById(_currentUserProvider.GetCurrentUser().Id);
        user.Avatar = input.Avatar;
        _sysAppLogger.Log(user, "更新用户善头像");
        await _unitOfWork.CommitAsync();
        await _sysUserQuery.RemoveCache(user.Id);
    }

    /// <summary>
    /// The old password must match before ChangePassword runs; no cache removal follows, unlike the
    /// profile and avatar updates.
    /// </summary>
    [Route("UpdatePassword")]
    [Display(Name = "修改自己的密码")]
    [Authorize]
    public async Task UpdatePassword([FromBody] UpdatePasswordInput input)
    {
        var user = _sysUserRepo.GetQuery().ById(_currentUserProvider.GetCurrentUser().Id);
        if (user.HashPassword(input.OldPassword) != user.Password)
        {
            throw new MoonlitValidationException("原密码错误");
        }
        user.ChangePassword(input.NewPassword);
        _sysAppLogger.Log(user, "更新用户密码");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// Sets the password of the user with the given id without asking for the old one, once the two
    /// form fields are equal. There is no Authorize attribute on this method, so access depends on
    /// the class-level ResourceAuthorize.
    /// </summary>
    [Route("changePassword")]
    [Display(Name = "修改密码")]
    public async Task ChangePassword(long id, [FromBody] SysUserChangePasswordForm form)
    {
        if (form.PasswordNew != form.PasswordNewConfirm)
        {
            throw new MoonlitValidationException("两次输入的密码不一致");
        }

        var user = _sysUserRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        user.ChangePassword(form.PasswordNew);
        _sysAppLogger.Log(user, "更新用户密码");
        await _unitOfWork.CommitAsync();
    }


    /// <summary>
    /// CopyPropertiesTo runs first on a blank entity. When no password is supplied, a random GUID
    /// string is used instead, so ChangePassword is called for every new user.
    /// </summary>
    [Route("Add")]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysUserForm form)
    {
        var user = new SysUser();
        form.CopyPropertiesTo(user);
        if (!string.IsNullOrEmpty(form.Password))
        {
            user.ChangePassword(form.Password);
        }
        else
        {
            user.ChangePassword(Guid.NewGuid().ToString());
        }
        _sysUserRepo.Add(user);
        _sysAppLogger.Log(user, "创建用户");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// A blank password keeps the existing one, and any other value replaces it; the other form
    /// fields pass through CopyPropertiesTo alongside the entity's current values.
    /// </summary>
    [Route("Edit")]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysUserForm form)
    {
        var user = _sysUserRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        form.CopyPropertiesTo(user);
        if (!string.IsNullOrEmpty(form.Password))
        {
            user.ChangePassword(form.Password);
        }
        _sysAppLogger.Log(user, "更新用户资料");
        await _unitOfWork.CommitAsync();
        _sysUserQuery.RemoveCache(id);
    }

    /// <summary>
    /// Returns null rather than throwing when no user has the id.
    /// </summary>
    [Route("GetUserById")]
    [Authorize]
    public SysUserDto GetUserById(long id)
    {
        var user = _sysUserRepo.GetQuery().ById(id);
        if (user != null)
        {
            return new SysUserDto().CopyPropertiesFrom(user);
        }
        return null;
    }
    /// <summary>
    /// A given Status is parsed with Convert.ToInt32, so a non-numeric value throws
    /// FormatException. Rows are loaded into memory before labels are built. For example, Name u1
    /// with NickName Ops gives u1(Ops); without a nick name the label is the name, or an empty
    /// string when the name is null.
    /// </summary>
    [Route("SelectList")]
    [AllowAnonymous]
    public List<SelectListDto> SelectList([FromBody] SysUserSelectListInput input)
    {
        var query = _sysUserRepo.GetQuery();
        if (!string.IsNullOrEmpty(input.Status))
        {
            var status = Convert.ToInt32(input.Status);
            query = query.Where(x => x.Status == status);
        }
        return query.ToList().Select(user =>
        {
            var label = !string.IsNullOrWhiteSpace(user.NickName)
                ? user.Name + "(" + user.NickName + ")"
                : user.Name ?? "";
            return new SelectListDto(user.Id, label);
        }).ToList();
    }
    /// <summary>
    /// Maps each user whose Id appears in input.Ids; ids with no matching user are simply absent
    /// from the result.
    /// </summary>
    [Route("SelectUserByIdList")]
    [Authorize]
    public List<SysUserDto> SelectUserByIdList([FromBody] IdsInput<long> input)
    {
        return _sysUserRepo.GetQuery().Where(x => input.Ids.Contains(x.Id)).ToList().Select(user =>
        {
            return new SysUserDto().CopyPropertiesFrom(user);
        }).ToList();
    }

    /// <summary>
    /// Row shape for Excel import, with each property bound to the column carrying the given
    /// header.
    /// </summary>
    public class ImportData
    {
        [ExcelColumn("登录名")]
        public string Name { get; set; }
        [ExcelColumn("姓名")]
        public string RealName { get; set; }

        [ExcelColumn("电话")]
        public string Phone { get; set; }
    }

    /// <summary>
    /// Request body for UpdateProfile; PhoneNumber is stored in the user's Phone field.
    /// </summary>
    public class UpdateProfileInput
    {
        public string NickName { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class UpdateAvatarInput
    {
        public string Avatar { get; set; }
    }

    public class UpdatePasswordInput
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
