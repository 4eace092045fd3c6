using Depo_ve_Üretim_Takip;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Views.Personel;

namespace DepoUretimTakip.Tests;

// Start and licence, login, menu permissions, Personel Listesi, device and label settings.
[Collection("api")]
public class AccessTests
{
    [Fact]
    public async Task Licence_server_stand_in_refuses_a_saved_key_with_its_reason()
    {
        // App and LicenseWindow send this request
        var result = await StubApi.Data<LicenseValidationResult>(new ApiRequest
        {
            Action = "validateLicense",
            Data = new { licenseKey = "ABCD-EFGH-1234", hwid = HardwareId.Get() }
        });

        Assert.False(result.IsValid);
        Assert.False(string.IsNullOrWhiteSpace(result.Message));
    }

    /// <summary>
    /// The plain password goes under password_hash, and Login below sends the same plain text under
    /// password, so both calls must carry it exactly as typed.
    /// </summary>
    private static object NewPersonel(string username, string password, string role, string pagePermissions) => new
    {
        company_id = GlobalSettings.CurrentCompanyId,
        full_name = "Ayşe Yılmaz",
        username,
        password_hash = password,
        role,
        page_permissions = pagePermissions,
        android_permissions = "[]",
        is_password_policy = true
    };

    private static Task<ApiResponse<User>?> Login(string username, string password) => ApiService.ExecuteAsync<User>(new ApiRequest
    {
        Action = "login",
        CompanyId = GlobalSettings.CurrentCompanyId,
        Data = new { username, password }
    });

    [Fact]
    public async Task Login_takes_the_right_password_of_an_active_user_of_the_company_only()
    {
        // The last step relies on NewCompany moving CurrentCompanyId to a company with no user
        // "ayse", because Login sends that id.
        StubApi.NewCompany();
        await StubApi.Create<object>("users", NewPersonel("ayse", "Gizli.123", "staff", "[\"Stok\",\"Uretim\"]"));

        var ok = await Login("ayse", "Gizli.123");
        Assert.True(ok?.Success, ok?.Message);
        Assert.Equal("Ayşe Yılmaz", ok!.Data!.FullName);
        Assert.Equal("staff", ok.Data.Role);
        Assert.Equal("[\"Stok\",\"Uretim\"]", ok.Data.PagePermissions);

        // Only the case of the first letter differs, so this step checks that the password
        // comparison is case sensitive.
        var wrong = await Login("ayse", "gizli.123");
        Assert.False(wrong?.Success);
        Assert.False(string.IsNullOrEmpty(wrong?.Message));

        StubApi.NewCompany();
        Assert.False((await Login("ayse", "Gizli.123"))?.Success);
    }

    [Fact]
    public async Task Personel_is_listed_edited_and_a_passive_one_cannot_log_in()
    {
        StubApi.NewCompany();
        await StubApi.Create<object>("users", NewPersonel("mehmet", "Parola1", "staff", "[\"Urun\"]"));
        var user = Assert.Single(await StubApi.All<UserViewModel>("users"));
        Assert.Equal("Aktif", user.StatusText);
        Assert.Equal("Pasif Yap", user.ActionText);

        // AddPersonelModal edit without a new password keeps the old one
        await StubApi.Data<object>(new ApiRequest
        {
            Action = "update", Table = "users", Id = user.Id,
            Data = new { company_id = GlobalSettings.CurrentCompanyId, full_name = "Mehmet Kaya", username = "mehmet", role = "admin", page_permissions = "[]", android_permissions = "[]" }
        });
        Assert.True((await Login("mehmet", "Parola1"))?.Success);

        // PersonelListesiPage.BtnToggleStatus_Click
        await StubApi.Data<object>(new ApiRequest
        {
            Action = "update", Table = "users", Id = user.Id,
            Data = new { isActive = !user.IsActive, companyId = GlobalSettings.CurrentCompanyId }
        });
        var passive = Assert.Single(await StubApi.All<UserViewModel>("users"));
        // The name and role from the earlier edit must survive this update, which sends only
        // isActive and the company.
        Assert.Equal(("Mehmet Kaya", "admin", "Pasif", "Aktif Yap"), (passive.FullName, passive.Role, passive.StatusText, passive.ActionText));
        Assert.False((await Login("mehmet", "Parola1"))?.Success);
    }

    [Fact]
    public void Menu_permissions_admin_sees_every_area_staff_only_its_tags()
    {
        // An admin with an empty permission list still passes, so the admin role must not depend
        // on the tag list.
        GlobalSettings.Role = "admin";
        GlobalSettings.PagePermissions = "";
        Assert.True(GlobalSettings.HasPermission("Depo"));

        GlobalSettings.Role = "staff";
        GlobalSettings.PagePermissions = "[\"Stok\",\"Uretim\"]";
        Assert.True(GlobalSettings.HasPermission("Stok"));
        Assert.False(GlobalSettings.HasPermission("Depo"));

        // A staff user with no tags gets no area at all.
        GlobalSettings.PagePermissions = "";
        Assert.False(GlobalSettings.HasPermission("Stok"));
    }

    [Fact]
    public void Saved_settings_come_back_after_Load_and_the_COM_port_lands_where_Etiketler_reads_it()
    {
        // ApiUrl is not changed before Save, so its assert only shows that Load keeps the saved
        // value.
        string apiUrl = GlobalSettings.ApiUrl;
        GlobalSettings.LicenseKey = "ABCD-EFGH-1234";
        GlobalSettings.SavedComPort = "COM7";      // Cihaz Ayarları
        GlobalSettings.SavedBaudRate = 19200;
        GlobalSettings.LabelWidthMm = 80;          // Etiket Tasarımı
        GlobalSettings.LabelHeightMm = 50;
        GlobalSettings.LabelOrientation = 1;
        GlobalSettings.Save();

        // These are set away from the saved values, so the asserts below pass only if Load reads
        // the settings back. LabelHeightMm is left at 50.
        GlobalSettings.LicenseKey = "";
        GlobalSettings.SavedComPort = "";
        GlobalSettings.SavedBaudRate = 9600;
        GlobalSettings.LabelWidthMm = 100;
        GlobalSettings.LabelOrientation = 0;
        GlobalSettings.Load();

        Assert.Equal(("ABCD-EFGH-1234", apiUrl), (GlobalSettings.LicenseKey, GlobalSettings.ApiUrl));
        Assert.Equal(("COM7", 19200), (GlobalSettings.SavedComPort, GlobalSettings.SavedBaudRate));
        Assert.Equal((80.0, 50.0, 1), (GlobalSettings.LabelWidthMm, GlobalSettings.LabelHeightMm, GlobalSettings.LabelOrientation));

        // EtiketlerPage.PrintLabel: port on line 1, baud on line 2 of comport.txt beside the exe
        var lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "comport.txt"));
        Assert.Equal("COM7", lines[0]);
        Assert.Equal(19200, int.Parse(lines[1]));
    }

    [Fact]
    public async Task Unreachable_API_comes_back_as_a_failed_response_with_a_message()
    {
        string apiUrl = GlobalSettings.ApiUrl;
        // The URL is restored in finally so the later tests in the "api" collection still reach
        // the API.
        GlobalSettings.ApiUrl = StubApi.FreeLoopbackUrl();  // nothing listens there
        try
        {
            // The test expects a response with Success false and a message, not an exception, when
            // nothing answers.
            var response = await ApiService.ExecuteAsync<List<Customer>>(new ApiRequest { Action = "getAll", Table = "customers", CompanyId = 1 });
            Assert.False(response?.Success);
            Assert.False(string.IsNullOrEmpty(response?.Message));
        }
        finally
        {
            GlobalSettings.ApiUrl = apiUrl;
        }
    }

    [Fact]
    public async Task Company_and_licence_details_are_read_for_the_current_company()
    {
        // CurrentCompanyId is switched to this company, so the licence row and the getById below
        // both use its id.
        var company = await StubApi.Create<System.Text.Json.JsonElement>("companies", new { name = "Yıldız Plastik", tax_number = "1234567890", email = "info@yildiz.com.tr", phone = "0212 555 00 00" });
        GlobalSettings.CurrentCompanyId = company.GetProperty("id").GetInt32();
        await StubApi.Create<object>("licenses", new { company_id = GlobalSettings.CurrentCompanyId, license_key = "ABCD-EFGH-1234", hwid = HardwareId.Get(), is_active = true, expiry_date = (DateTime?)null });

        // FirmaBilgileriPage.LoadDataAsync
        var details = await StubApi.Data<Company>(new ApiRequest { Action = "getById", Table = "companies", Id = GlobalSettings.CurrentCompanyId });
        Assert.Equal(("Yıldız Plastik", "1234567890", "info@yildiz.com.tr"), (details.Name, details.TaxNumber, details.Email));
        var licence = Assert.Single(await StubApi.All<License>("licenses"));
        Assert.Equal(("ABCD-EFGH-1234", HardwareId.Get(), true, (DateTime?)null), (licence.LicenseKey, licence.Hwid, licence.IsActive, licence.ExpiryDate));
    }

    [Fact]
    public async Task Bug_report_is_accepted()
    {
        // HataBildirPage.BtnSubmit_Click
        var response = await ApiService.ExecuteAsync<object>(new ApiRequest
        {
            Action = "create", Table = "bugs",
            Data = new { title = "Etiket basılmıyor", description = "COM3 seçili, yazıcı yanıt vermiyor." }
        });
        Assert.True(response?.Success, response?.Message);
    }
}
