/*
 * Runs departments, employees, permission groups, role-limited trees, fingerprints, system users,
 * card stock and the card lifecycle through the business layer, then checks the results with
 * direct SQL against `DataBaseCom._db`. The helpers `Dpt` and `Emp` create rows through the
 * business classes and read them back by number, so later steps get real IDs. `Q` and `V` read the
 * tables that those calls wrote. `Poll` waits for grants that show up only after a delay. Some
 * tests change static `LoginUtil` state (`_user`, `IsUseIDCode`), and other code reads that state.
 * Each test uses its own J9-prefixed numbers and card IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Model;
using QuameNex.Bll;
using QuameNex.Common.Data;
using QuameNex.Dal;
using QuameNex.Dal.Access684;
using QuameNex.Model;
using Xunit;

namespace QuameNex.Tests
{
    public class Jobs1to10Tests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every fact, so `TestDb.Start` runs before
        /// each test in this class.
        /// </summary>
        public Jobs1to10Tests() { TestDb.Start(); }

        /// <summary>
        /// Business calls return JSON text. This check only looks for the exact substring
        /// `"Success":true` without parsing, so output written as `"Success": true` would count as
        /// a failure.
        /// </summary>
        static bool Ok(string json) => json.Contains("\"Success\":true");
        static DataTable Q(string sql, object p = null) => DataBaseCom._db.ExecuteDataTable(sql, p);
        /// <summary>
        /// Returns the first column of the first row. If the query returns no rows, `Rows[0]`
        /// throws instead of returning null.
        /// </summary>
        static object V(string sql, object p = null) => Q(sql, p).Rows[0][0];

        /// <summary>
        /// The department name is "J9部门" followed by the number. Job3 searches the tree text for
        /// exactly that, for example "J9部门J9R1". If the add fails, its message becomes the
        /// assertion text.
        /// </summary>
        static DepartmentModel Dpt(string no)
        {
            Assert.True(DepartmentBll.Instance.AddNewDepartment(new DepartmentModel { DptNo = no, DptName = "J9部门" + no }, out string msg), msg);
            return DepartmentBll.Instance.GetByNo(no);
        }

        /// <summary>
        /// The second model carries only the card. A null card gives an employee with no card. The
        /// employee is read back by number so the caller gets the stored `EmpID` and other
        /// filled-in fields.
        /// </summary>
        static EmployeeModel Emp(string no, DepartmentModel d, string card = null)
        {
            var e = new EmployeeModel { EmpNo = no, EmpName = "J9人" + no, DptID = d.DptID, DptName = d.DptName, CardID = card };
            string r = EmployeeBll.Instance.AddNewEmp(e, new EmployeeModel { CardID = card }, false, null, null);
            Assert.True(Ok(r), r);
            return EmployeeBll.Instance.GetByNo(no);
        }

        /// <summary>
        /// Checks four things: renaming a department also rewrites the `DptName` copied onto its
        /// employees, a duplicate `DptNo` is refused on edit, and a department cannot be deleted
        /// while it has child departments or staff. Once the child is empty, the delete succeeds.
        /// </summary>
        [Fact]
        public void Job1_edit_renames_staff_and_delete_refuses_parents_and_staffed()
        {
            var bll = DepartmentBll.Instance;
            var d = Dpt("J9D1");
            Assert.True(bll.AddNewDepartment(new DepartmentModel { DptNo = "J9D1a", DptName = "J9子", DptParntID = d.DptID }, out string msg), msg);
            var child = bll.GetByNo("J9D1a");
            var e = Emp("J9E1", child);

            child.DptName = "J9子改";
            Assert.True(bll.EditDepartment(child, null, null, out msg), msg);
            Assert.Equal("J9子改", V("SELECT DptName FROM Employee WHERE EmpID=@id", new { id = e.EmpID }));
            // Gives the child the parent's number "J9D1", which triggers the duplicate-number
            // check.
            Assert.False(bll.EditDepartment(new DepartmentModel { DptID = child.DptID, DptNo = "J9D1", DptName = "x" }, null, null, out msg));
            Assert.Equal("部门编码已存在！", msg);

            // The order matters. The parent fails because the child still exists. The child fails
            // while J9E1 is in it, and succeeds only after that employee is deleted.
            Assert.False(bll.DeleteDepartment(d.DptID, out msg));
            Assert.Equal("有下级部门数据，不能删除。", msg);
            Assert.False(bll.DeleteDepartment(child.DptID, out msg));
            Assert.Equal("有人员数据，不能删除。", msg);
            EmployeeBll.Instance.Delete(e.EmpID);
            Assert.True(bll.DeleteDepartment(child.DptID, out msg), msg);
            Assert.Null(bll.GetByNo("J9D1a"));
        }

        /// <summary>
        /// Re-runs the query up to 100 times with a 100 ms sleep between tries, so it waits about
        /// 10 seconds at most. It returns the last count so that a timeout shows the real number.
        /// For example, with want = 2 and counts 1, 1, 2 it returns 2 after roughly 200 ms.
        /// </summary>
        static int Poll(string sql, object p, int want)
        {
            int n = 0;
            for (int i = 0; i < 100 && (n = Q(sql, p).Rows.Count) != want; i++) System.Threading.Thread.Sleep(100);
            return n;
        }

        /// <summary>
        /// Setting `CompetenceGroupDID` 92 on a department with three staff should give
        /// `EmpCompetenceList` rows only to the two employees who have cards. Returning a card
        /// drops that employee's row. Moving in a carded employee adds one. Setting the group back
        /// to 0 removes every row for the department.
        /// </summary>
        [Fact]
        public void Job2_department_permission_group_reaches_carded_staff_and_is_withdrawn()
        {
            var d = Dpt("J9D2");
            var e1 = Emp("J9E21", d, "00000092101");
            Emp("J9E22", d, "00000092201");
            Emp("J9E23", d);
            const string sql = "SELECT * FROM EmpCompetenceList C JOIN Employee E ON E.EmpID=C.EmployeeID WHERE E.DptID=@id AND C.CompetenceGroupDID=92";

            d.CompetenceGroupDID = 92;
            Assert.True(DepartmentBll.Instance.EditDepartment(d, null, null, out string msg), msg);
            Assert.Equal(2, Poll(sql, new { id = d.DptID }, 2));

            // Returning e1's card leaves only J9E22's row, so the count drops from 2 to 1.
            Assert.Contains("退卡成功！", CardlistBll.Instance.RecedeCard(e1.EmpID, "00000092101", null, null, null, null));
            Assert.Equal(1, Poll(sql, new { id = d.DptID }, 1));

            // an employee whose old department is not found still gets the new one's group
            var moved = Emp("J9E26", Dpt("J9D2m"), "00000092601");
            // Only the department changes. The update call is given an empty old-department name.
            moved.DptID = d.DptID;
            Assert.True(Ok(EmployeeBll.Instance.UpdateEmp(moved, "", true, null, null, false)));
            Assert.Equal(2, Poll(sql, new { id = d.DptID }, 2));

            d.CompetenceGroupDID = 0;
            Assert.True(DepartmentBll.Instance.EditDepartment(d, null, null, out msg), msg);
            // This query leaves out the group filter, so it confirms that no rights of any group
            // remain for this department's staff.
            Assert.Equal(0, Poll("SELECT * FROM EmpCompetenceList C JOIN Employee E ON E.EmpID=C.EmployeeID WHERE E.DptID=@id", new { id = d.DptID }, 0));
        }

        /// <summary>
        /// Logs in as admin and sets `LoginUtil._user` before editing, because the grant path runs
        /// as the current user. The group row is inserted directly, and `SCOPE_IDENTITY` returns
        /// its new id.
        /// </summary>
        [Fact]
        public void Job2_public_group_department_grants_template_rights_to_staff_and_newcomers()
        {
            Assert.True(BLLSYSUSERS.Instance.UserLogin("admin", "admin"));
            LoginUtil._user = UserDal.Instance.GetUserBy("admin");
            int gid = Convert.ToInt32(DataBaseCom._db.ExecuteScalar("INSERT INTO CompetenceListAuthorityGroup (Name) VALUES ('J9公共'); SELECT CAST(SCOPE_IDENTITY() AS int)"));
            var d = Dpt("J9D2b");
            Emp("J9E24", d, "00000092401");
            const string sql = "SELECT C.CardNo FROM CompetenceListAuthorityEmployee C JOIN CompetenceListAuthorityRight R ON R.EmployeeRightId=C.Id JOIN Employee E ON E.EmpID=C.EmployeeId WHERE E.DptID=@id AND R.CompetenceListAuthorityGroupId=@gid";
            var p = new { id = d.DptID, gid };

            // `PermType` 1 together with a group should give every carded staff member a
            // `CompetenceListAuthorityEmployee` row linked to a right of that group. An employee
            // added later also gets one, so the count goes from 1 to 2.
            d.PermType = 1;
            d.CompetenceGroupDID = gid;
            Assert.True(DepartmentBll.Instance.EditDepartment(d, null, null, out string msg), msg);
            Assert.Equal(1, Poll(sql, p, 1));
            var e = Emp("J9E25", d, "00000092501");
            Assert.Equal(2, Poll(sql, p, 2));

            Assert.Contains("退卡成功！", CardlistBll.Instance.RecedeCard(e.EmpID, "00000092501", null, null, null, null));
            // Returning the card is expected to delete that employee's authority rows by `CardNo`.
            Assert.Equal(0, Q("SELECT * FROM CompetenceListAuthorityEmployee WHERE CardNo='00000092501'").Rows.Count);
        }

        /// <summary>
        /// A role is granted only J9R1 through `Sys_Roles_Departments`. After logging in as a user
        /// of that role, the limited tree (called with `false`) must set the flag to 1 and list
        /// J9R1 but not J9R2. `GetByPerm` must return exactly that one department id. The call with
        /// `true` must set the flag to 0.
        /// </summary>
        [Fact]
        public void Job3_role_scoped_tree_shows_only_granted_departments()
        {
            var a = Dpt("J9R1");
            Dpt("J9R2");
            DataBaseCom._db.ExecuteNonQuery("INSERT INTO Sys_Roles (RoleOperatorID, RoleName) VALUES (0, 'J9角色')");
            int role = Convert.ToInt32(V("SELECT KeyId FROM Sys_Roles WHERE RoleName='J9角色'"));
            DataBaseCom._db.ExecuteNonQuery("INSERT INTO Sys_Roles_Departments (RoleID, DepID) VALUES (@role, @dep)", new { role, dep = a.DptID });
            string r = BLLSYSUSERS.Instance.AddUser(new User { UserName = "j9role", PassWord = "p" }, role.ToString());
            Assert.True(Ok(r), r);
            Assert.True(BLLSYSUSERS.Instance.UserLogin("j9role", "p"));
            LoginUtil._user = UserDal.Instance.GetUserBy("j9role");

            int flag = -1;
            string tree = BLLSYSUSERS.Instance.GetDepartmentTreeData(LoginUtil._user.KeyId, false, ref flag);
            Assert.Equal(1, flag);
            Assert.Contains("J9部门J9R1", tree);
            Assert.DoesNotContain("J9部门J9R2", tree);
            Assert.Equal(new[] { a.DptID }, Department_SelectBll.Instance.GetByPerm(false, LoginUtil._user.KeyId).Select(x => x.DptID));
            BLLSYSUSERS.Instance.GetDepartmentTreeData(LoginUtil._user.KeyId, true, ref flag);
            Assert.Equal(0, flag);

            // a role with no departments falls back to its parent role's, and with no parent to the whole tree
            DataBaseCom._db.ExecuteNonQuery("INSERT INTO Sys_Roles (RoleOperatorID, RoleName) VALUES (@role, 'J9子角色')", new { role });
            int sub = Convert.ToInt32(V("SELECT KeyId FROM Sys_Roles WHERE RoleName='J9子角色'"));
            Assert.True(Ok(BLLSYSUSERS.Instance.AddUser(new User { UserName = "j9sub", PassWord = "p" }, sub.ToString())));
            LoginUtil._user = UserDal.Instance.GetUserBy("j9sub");
            tree = BLLSYSUSERS.Instance.GetDepartmentTreeData(LoginUtil._user.KeyId, false, ref flag);
            Assert.Equal(1, flag);
            Assert.Contains("J9部门J9R1", tree);
            Assert.DoesNotContain("J9部门J9R2", tree);
            // Passing an empty role list leaves the user with no role, so the next tree call falls
            // back to the whole tree and sets the flag to 0.
            Assert.Equal(1, BLLSYSUSERS.Instance.AddUserToRoles(LoginUtil._user.KeyId, ""));
            tree = BLLSYSUSERS.Instance.GetDepartmentTreeData(LoginUtil._user.KeyId, false, ref flag);
            Assert.Equal(0, flag);
            Assert.Contains("J9部门J9R2", tree);
        }

        /// <summary>
        /// Checks employee lookup by card, the duplicate number and card checks on add and update,
        /// the name check per department, a rename, and the single and batch delete paths with
        /// their `ZD_UpdateStatus` rows.
        /// </summary>
        [Fact]
        public void Job4_employee_add_edit_delete_and_their_checks()
        {
            var bll = EmployeeBll.Instance;
            var d = Dpt("J9D4");
            var e1 = Emp("J9E41", d, "00000094101");
            var e2 = Emp("J9E42", d);
            Assert.Equal(e1.EmpID, bll.GetByCardID("00000094101").EmpID);
            Assert.True(CardlistBll.Instance.IsCardUsed("00000094101"));

            // J9E41 already exists, so the add is refused by number.
            string r = bll.AddNewEmp(new EmployeeModel { EmpNo = "J9E41", EmpName = "x", DptID = d.DptID }, new EmployeeModel(), false, null, null);
            Assert.Contains("人员编号已存在！", r);
            // The card 00000094101 already belongs to e1, so the add is refused by card.
            r = bll.AddNewEmp(new EmployeeModel { EmpNo = "J9E43", EmpName = "x", CardID = "00000094101" }, new EmployeeModel { CardID = "00000094101" }, false, null, null);
            Assert.Contains("卡号已存在！", r);
            Assert.True(bll.HasEmpNameBy(e2.EmpName, d.DptID));
            // `d.DptID + 1` stands for another department id. The name check is scoped to one
            // department, so it finds nothing there.
            Assert.False(bll.HasEmpNameBy(e2.EmpName, d.DptID + 1));
            // An empty argument is expected to throw `ArgumentException`.
            Assert.Throws<ArgumentException>(() => bll.GetVisitorsEmployee(""));

            e2.EmpName = "J9改名";
            Assert.True(Ok(bll.UpdateEmp(e2, d.DptName, false, null, null, false)));
            Assert.Equal("J9改名", bll.GetByID(e2.EmpID).EmpName);
            // Giving e2 the number of e1 makes the update report the duplicate-number message.
            e2.EmpNo = "J9E41";
            Assert.Contains("人员编号已存在", bll.UpdateEmp(e2, d.DptName, false, null, null, false));

            // Deleting e1 on its own is expected to return -1. The batch form, which takes
            // comma-joined ids and `true`, then removes both employees.
            Assert.Equal(-1, bll.Delete(e1.EmpID));
            r = bll.Delete(e1.EmpID + "," + e2.EmpID, true);
            Assert.True(Ok(r), r);
            Assert.Null(bll.GetByID(e2.EmpID));
            // Each employee deleted in the batch leaves one `ZD_UpdateStatus` row with `Updatekey`
            // DeleteEmployee and its `empno`, so two rows in all.
            Assert.Equal(2, Q("SELECT * FROM ZD_UpdateStatus WHERE Updatekey='DeleteEmployee' AND empno IN ('J9E41','J9E42')").Rows.Count);
        }

        /// <summary>
        /// With `IsUseIDCode` on, the main card is derived from the identity code. `IDCode` 9440044
        /// is 0x900B2C in hex, so the card becomes "0000000000900B2C" (left-padded to 16). That
        /// card is marked used, and a second employee with the same code is refused. The `finally`
        /// block resets the static flag so other tests run with it off.
        /// </summary>
        [Fact]
        public void Job4_identity_code_derives_the_main_card_on_edit()
        {
            var d = Dpt("J9D4b");
            var e = Emp("J9E44", d);
            LoginUtil.IsUseIDCode = true;
            try
            {
                e.IDCode = "9440044";
                string r = EmployeeBll.Instance.UpdateEmp(e, d.DptName, false, null, null, false);
                Assert.True(Ok(r), r);
                string card = EmployeeBll.Instance.GetByID(e.EmpID).CardID;
                Assert.Equal(9440044.ToString("X").PadLeft(16, '0'), card);
                Assert.True(CardlistBll.Instance.IsCardUsed(card));
                var other = Emp("J9E45", d);
                other.IDCode = "9440044";
                Assert.Contains("人员卡号已存在！", EmployeeBll.Instance.UpdateEmp(other, d.DptName, false, null, null, false));
            }
            finally { LoginUtil.IsUseIDCode = false; }
        }

        /// <summary>
        /// Terminating with today's date marks the employee terminated, clears the card and frees
        /// it. A date three days ahead only stores `TerminateDate` and keeps the card in use. After
        /// that date is moved back to yesterday, `AutoTerminate` completes the termination.
        /// </summary>
        [Fact]
        public void Job5_terminate_today_frees_cards_and_future_only_records_date()
        {
            var d = Dpt("J9D5");
            var e1 = Emp("J9E51", d, "00000095101");
            var e2 = Emp("J9E52", d, "00000095201");
            Assert.Equal(1, EmployeeBll.Instance.Terminate(e1, DateTime.Now.Date, null));
            Assert.Equal(1, EmployeeBll.Instance.Terminate(e2, DateTime.Now.Date.AddDays(3), null));

            var t1 = EmployeeBll.Instance.GetByID(e1.EmpID);
            Assert.True(t1.IsTerminated);
            Assert.True(string.IsNullOrEmpty(t1.CardID));
            Assert.False(CardlistBll.Instance.IsCardUsed("00000095101"));
            var t2 = EmployeeBll.Instance.GetByID(e2.EmpID);
            Assert.False(t2.IsTerminated);
            Assert.Equal(DateTime.Now.Date.AddDays(3), t2.TerminateDate);
            Assert.True(CardlistBll.Instance.IsCardUsed("00000095201"));

            // Sets `TerminateDate` directly because the test cannot wait for a real future date to
            // pass.
            DataBaseCom._db.ExecuteNonQuery("UPDATE Employee SET TerminateDate=@t WHERE EmpID=@id", new { t = DateTime.Now.Date.AddDays(-1), id = e2.EmpID });
            EmployeeBll.Instance.AutoTerminate(null, null);
            Assert.True(EmployeeBll.Instance.GetByID(e2.EmpID).IsTerminated);
            Assert.False(CardlistBll.Instance.IsCardUsed("00000095201"));
        }

        /// <summary>
        /// Stores and updates a `FingerInfo_ZhiAn` row. It then pushes device-9 fingerprints to a
        /// `LinuxFaceStub` and deletes the finger data. A second `DeleteFinger`, with nothing left
        /// to delete, is expected to fail.
        /// </summary>
        [Fact]
        public void Job6_fingerprints_store_update_and_delete()
        {
            var d = Dpt("J9D6");
            var e = Emp("J9E61", d);
            var fi = FingerInfoBll.Instance;
            Assert.Null(fi.Get_ZhiAn(e.EmpID));
            Assert.True(fi.Insert(new FingerInfo_ZhiAn { EmpID = e.EmpID, LeftCode1 = "L1" }));
            var z = fi.Get_ZhiAn(e.EmpID);
            Assert.Equal("L1", z.LeftCode1);
            z.RightCode1 = "R1";
            Assert.Equal(1, fi.Update(z));
            Assert.Equal("R1", fi.Get_ZhiAn(e.EmpID).RightCode1);

            // `Right2IsForce` = 1 marks FR2 as a forced finger. The expected pairs are (code,
            // forced): FL1 → false, FR2 → true.
            QuameNexFingerInfoDal.Instance.Insert(new QuameNexFingerInfoModel { UserID = e.EmpID, EmpID = e.EmpID, DevID = 9, LeftCode1 = "FL1", RightCode2 = "FR2", Right2IsForce = 1 });
            using (var dev = new QuameNex.Stubs.Devices.LinuxFaceStub("127.0.0.6"))
            {
                dev.Start();
                // The person J9E61 must already exist on the stub before fingers are sent to that
                // uuid.
                dev.People["J9E61"] = new QuameNex.Stubs.Devices.LinuxFacePerson { Uuid = "J9E61" };
                Assert.Equal("1", QuameNex.Bll.Access684.FaceTaskBll.SendLinuxFingers(e.EmpID, "127.0.0.6", "12345678", "J9E61").success);
                Assert.Equal(new[] { KeyValuePair.Create("FL1", false), KeyValuePair.Create("FR2", true) }, dev.People["J9E61"].Fingers);
            }
            DataBaseCom._db.ExecuteNonQuery("INSERT INTO FP1UserList (DevID, UserID) VALUES (9, @u)", new { u = e.EmpID });
            Assert.True(Ok(EmployeeBll.Instance.DeleteFingerData(e.EmpID.ToString(), 9)));
            Assert.True(Ok(EmployeeBll.Instance.DeleteFinger(e.EmpID.ToString())));
            Assert.Null(fi.Get(e.EmpID));
            Assert.False(Ok(EmployeeBll.Instance.DeleteFinger(e.EmpID.ToString())));
        }

        /// <summary>
        /// Covers adding a user and refusing a duplicate name, login with right, wrong and unknown
        /// credentials, both password-change calls, navigation by role, ignored doors, and
        /// deletion.
        /// </summary>
        [Fact]
        public void Job8_users_login_password_menus_and_ignored_doors()
        {
            var u = BLLSYSUSERS.Instance;
            string r = u.AddUser(new User { UserName = "j9user", PassWord = "secret" }, "");
            Assert.True(Ok(r), r);
            Assert.Contains("用户名已存在。", u.AddUser(new User { UserName = "j9user", PassWord = "x" }, ""));
            var user = UserDal.Instance.GetUserBy("j9user");

            Assert.True(u.UserLogin("j9user", "secret"));
            Assert.False(u.UserLogin("j9user", "wrong"));
            Assert.False(u.UserLogin("nobody-j9", "secret"));
            Assert.True(u.UserLogin("admin", "admin"));
            // `EditPassword` sets the password without checking the old one and returns 1.
            // `EditPassowrd` first checks the old password.
            Assert.Equal(1, u.EditPassword(user.KeyId, "new1"));
            Assert.True(u.UserLogin("j9user", "new1"));
            Assert.False(u.UserLogin("j9user", "secret"));
            Assert.Contains("旧密码不正确。", u.EditPassowrd(user.KeyId, "bad", "new2"));
            Assert.True(Ok(u.EditPassowrd(user.KeyId, "new1", "new2")));
            Assert.True(u.UserLogin("j9user", "new2"));

            // A user added with no role gets no navigation entries. Admin gets one entry for every
            // `Sys_Navigations` row.
            Assert.Empty(u.GetNavsBy(user));
            Assert.Equal(Q("SELECT * FROM Sys_Navigations").Rows.Count, u.GetNavsBy(UserDal.Instance.GetUserBy("admin")).Count());

            // A second `SetIgnoreDoors` call replaces the set: {3, 5} followed by {7} leaves only
            // 7. The first result is sorted because its order is not fixed.
            Assert.True(u.SetIgnoreDoors(user.KeyId, new List<int> { 3, 5 }));
            Assert.Equal(new[] { 3, 5 }, u.GetIgnoreDoors(user.KeyId).OrderBy(x => x));
            Assert.True(u.SetIgnoreDoors(user.KeyId, new List<int> { 7 }));
            Assert.Equal(new[] { 7 }, u.GetIgnoreDoors(user.KeyId));

            // The admin account is refused with the `SysAccountCannotDelete` text. After the new
            // user is deleted, its login fails.
            Assert.Contains("SysAccountCannotDelete", u.DeleteUser(UserDal.Instance.GetUserBy("admin").KeyId));
            Assert.True(Ok(u.DeleteUser(user.KeyId)));
            Assert.False(u.UserLogin("j9user", "new2"));
        }

        /// <summary>
        /// A numeric card "99001" is stored left-padded to 11 digits, "00000099001", so adding the
        /// padded form again reports a duplicate. A comma-separated string adds several cards at
        /// once. Stock cards count as unused until `AddOrUpdate` is called with `true`.
        /// </summary>
        [Fact]
        public void Job9_card_stock_pads_refuses_duplicates_and_hands_out_free_cards()
        {
            var c = CardlistBll.Instance;
            Assert.True(Ok(c.AddCard(new CardlistModel { CardID = "99001" })));
            Assert.NotNull(c.Get("00000099001"));
            Assert.Contains("卡号已存在！", c.AddCard(new CardlistModel { CardID = "00000099001" }));
            Assert.True(Ok(c.AddCard("J9C1,J9C2")));
            Assert.Contains("卡号已存在！", c.AddCard("J9C1"));
            // after a row is deleted, a new card does not get a CardNo that is still in use
            c.Delete(c.Get("J9C1").ID);
            Assert.True(Ok(c.AddCard("J9C4")));
            // J9C4 is added after J9C1's row is deleted, yet it must still get a `CardNo`
            // different from the one J9C2 holds.
            Assert.NotEqual(c.Get("J9C2").CardNo, c.Get("J9C4").CardNo);
            Assert.True(Ok(c.AddCard("J9C1")));
            Assert.False(c.IsCardUsed("J9C1"));
            Assert.False(c.IsCardUsed("J9-none"));

            // Asks for a free stock card. The card returned must exist in stock and must not be in
            // use.
            string free = c.GetNewCard();
            Assert.NotNull(c.Get(free));
            Assert.False(c.IsCardUsed(free));
            c.AddOrUpdate("J9C3", true);
            Assert.True(c.IsCardUsed("J9C3"));
            Assert.True(c.IsCardidBy("J9C3"));
        }

        /// <summary>
        /// Issues two cards to an employee, then checks that the first card cannot be one another
        /// employee uses. It locks and unties card 1, exchanges it for a new number, and finally
        /// returns both cards.
        /// </summary>
        [Fact]
        public void Job10_card_issue_lock_untie_exchange_and_return()
        {
            var c = CardlistBll.Instance;
            var d = Dpt("J9D10");
            var e = Emp("J9E101", d);
            var other = Emp("J9E102", d, "00000091020");

            e.CardID = "00000091010";
            e.CardID2 = "00000091011";
            Assert.True(Ok(c.IssueCard(e)));
            var got = EmployeeBll.Instance.GetByID(e.EmpID);
            Assert.Equal("00000091010", got.CardID);
            Assert.Equal("00000091011", got.CardID2);
            Assert.True(c.IsCardUsed("00000091011"));
            // 00000091020 belongs to J9E102, so issuing it as card 1 to e is refused.
            Assert.Contains("卡1已被使用！", c.IssueCard(new EmployeeModel { EmpID = e.EmpID, CardID = "00000091020" }));

            Assert.True(Ok(c.LockCard("00000091010", null, null, null)));
            Assert.True(c.Get("00000091010").IsLoss);
            Assert.True(Ok(c.UntieCard("00000091010", null, null, null)));
            Assert.False(c.Get("00000091010").IsLoss);
            // Locking a null card is expected to fail.
            Assert.False(Ok(c.LockCard(null, null, null, null)));

            // After the exchange, the employee's `CardID` is the new card, the old card is free
            // and the new one is in use.
            Assert.True(c.ExchangeCard(e.EmpID, "00000091012", "00000091010", 1, null, null));
            Assert.Equal("00000091012", EmployeeBll.Instance.GetByID(e.EmpID).CardID);
            Assert.False(c.IsCardUsed("00000091010"));
            Assert.True(c.IsCardUsed("00000091012"));

            Assert.Contains("退卡成功！", c.RecedeCard(e.EmpID, "00000091012", "00000091011", null, null, null));
            got = EmployeeBll.Instance.GetByID(e.EmpID);
            Assert.True(string.IsNullOrEmpty(got.CardID) && string.IsNullOrEmpty(got.CardID2));
            Assert.False(c.IsCardUsed("00000091012"));
            // An unknown employee id (-9) returns exactly "退卡失败".
            Assert.Equal("退卡失败", c.RecedeCard(-9, "x", null, null, null, null));
        }
    }
}
