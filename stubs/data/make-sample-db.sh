#!/usr/bin/env bash
# Stand-in for a test database (*.ctd) written by the testing machine's software, which cannot be
# had here. Makes a small SQLite file with the tables and columns CallaRio queries
# (src/Infrastructure/DbHelper/ModuleFunction.cs, ModuleChannelCal.cs,
# src/Features/Charting/SampleTableBuilder.cs, src/Infrastructure/Data/*.cs): a tensile test of
# three flat steel specimens (TestNo 1, 2, 3), one curve table per specimen.
#
# Usage: make-sample-db.sh [OUTPUT]      (default: sample.ctd; an existing file is replaced)
# Needs the sqlite3 command-line shell.
#
# Conventions the program relies on:
#  - Scalars are read as text and parsed, so integer columns hold SQLite integers (3, not 3.0).
#  - Stored values are in base units: N, mm, s, MPa (N/mm²), mm/mm for strain, mm²; the unit
#    class + index of a parameter/channel names the display unit, whose "name,coeff,offset" comes
#    from the registry (stubs/data/make-units-registry.sh): shown = (raw + offset) / coeff.
#    Unit classes used here: 2 time, 3 length, 6 force, 8 stress, 10 strain, 18 area.
#  - Display names: displayName{0,1,7,8}/displaySymbol{...} = Chinese, English, Polish, Russian.
#  - Curve tables are named by TestNo and their columns by decimal channel id: 4096 time (s),
#    4097 load (N), 4098 crosshead position (mm), 4099 extensometer (mm); rows in rowid order.
#  - ChannelList.ChannelCellList: records separated by '|', each "kind,value[,unitClass,unitIndex]"
#    (10 constant, 20 data channel, 30 user parameter, 40 calc/result parameter); FuncId is
#    one of ModuleChannelCal.ChannelFunc*.
#  - Results (Fm, Rm, Rp0.2, A) are computed from the curves themselves, so they agree with them.
set -euo pipefail

out="${1:-sample.ctd}"
command -v sqlite3 >/dev/null || { echo "sqlite3 not found (apt-get install sqlite3)" >&2; exit 1; }
mkdir -p "$(dirname -- "$out")"
tmp="$(mktemp "${out}.XXXXXX")"
trap 'rm -f -- "$tmp"' EXIT

sqlite3 -bail "$tmp" >/dev/null <<'SQL'
PRAGMA journal_mode = DELETE;
BEGIN;

-- Test standard: Standard is a template standard key (TemplateStandardHelper: STANDARD_TENSION,
-- STANDARD_COMPRESSION, STANDARD_BEND), StdCode the norm shown in reports.
CREATE TABLE Setting (Standard TEXT, StdCode TEXT);
INSERT INTO Setting VALUES ('STANDARD_TENSION', 'GB/T 228.1-2021');

-- Times are Unix seconds (shown +8 h by the program).
CREATE TABLE TestRunList (TestNo INTEGER PRIMARY KEY, SpecimenID TEXT, DeformSwitch INTEGER DEFAULT 0,
  StartTime INTEGER, FinishTime INTEGER);

CREATE TABLE InPutList (ParamID INTEGER, ParamName TEXT, UnitClass INTEGER DEFAULT 0, UnitIndex INTEGER DEFAULT 0,
  InputType INTEGER DEFAULT 10, ModifyRule INTEGER DEFAULT 0, ModifyType INTEGER DEFAULT 0, IsSelected INTEGER DEFAULT 1,
  displayName0 TEXT, displaySymbol0 TEXT, displayName1 TEXT, displaySymbol1 TEXT,
  displayName7 TEXT, displaySymbol7 TEXT, displayName8 TEXT, displaySymbol8 TEXT);
CREATE TABLE CalcList (ParamID INTEGER, ParamName TEXT, UnitClass INTEGER DEFAULT 0, UnitIndex INTEGER DEFAULT 0,
  ModifyRule INTEGER DEFAULT 0, ModifyType INTEGER DEFAULT 0, IsSelected INTEGER DEFAULT 1,
  displayName0 TEXT, displaySymbol0 TEXT, displayName1 TEXT, displaySymbol1 TEXT,
  displayName7 TEXT, displaySymbol7 TEXT, displayName8 TEXT, displaySymbol8 TEXT);
CREATE TABLE OutPutList (ParamID INTEGER, ParamName TEXT, UnitClass INTEGER DEFAULT 0, UnitIndex INTEGER DEFAULT 0,
  ModifyRule INTEGER DEFAULT 0, ModifyType INTEGER DEFAULT 0, IsSelected INTEGER DEFAULT 1, IsShowDot INTEGER DEFAULT 0,
  displayName0 TEXT, displaySymbol0 TEXT, displayName1 TEXT, displaySymbol1 TEXT,
  displayName7 TEXT, displaySymbol7 TEXT, displayName8 TEXT, displaySymbol8 TEXT);
CREATE TABLE ChannelList (channelid INTEGER, IsSample INTEGER DEFAULT 1, UnitClass INTEGER DEFAULT 0,
  UnitIndex INTEGER DEFAULT 0, FuncId INTEGER DEFAULT 0, ChannelCellList TEXT,
  displayName0 TEXT, displayName1 TEXT, displayName7 TEXT, displayName8 TEXT);
CREATE TABLE CalParam (ParamId INTEGER, Channel INTEGER);
CREATE TABLE ResultParam (ParamId INTEGER, Channel INTEGER);
CREATE TABLE ParamValue (TestNo INTEGER, ParamId INTEGER, ParamValue REAL, ParamText TEXT);

-- Input parameters. InputType 10 number, 20 text box. ModifyType 20 = round half away from zero,
-- ModifyRule = step (40: 0.01, 30: 0.5, 1010: 1). Ids 69702 (Le) and 69722 (Lc) are the ones
-- SampleTableBuilder reads directly.
INSERT INTO InPutList (ParamID, ParamName, UnitClass, UnitIndex, InputType, ModifyRule, ModifyType, IsSelected,
  displayName0, displaySymbol0, displayName1, displaySymbol1, displayName7, displaySymbol7, displayName8, displaySymbol8) VALUES
 (69632, 'Material',        0, 0, 20,  0,  0, 1, '材料牌号',     '',   'Material',                 '',   'Materiał',                     '',   'Материал',                         ''),
 (69682, 'Width',           3, 0, 10, 40, 20, 1, '试样宽度',     'b0', 'Specimen width',           'b0', 'Szerokość próbki',             'b0', 'Ширина образца',                   'b0'),
 (69692, 'Thickness',       3, 0, 10, 40, 20, 1, '试样厚度',     'a0', 'Thickness',                'a0', 'Grubość próbki',               'a0', 'Толщина образца',                  'a0'),
 (69712, 'GaugeLength',     3, 0, 10, 40, 20, 1, '原始标距',     'L0', 'Original gauge length',    'L0', 'Początkowa długość pomiarowa', 'L0', 'Начальная расчётная длина',        'L0'),
 (69702, 'ExtGaugeLength',  3, 0, 10, 40, 20, 0, '引伸计标距',   'Le', 'Extensometer gauge length','Le', 'Baza ekstensometru',           'Le', 'База экстензометра',               'Le'),
 (69722, 'ParallelLength',  3, 0, 10, 40, 20, 0, '平行长度',     'Lc', 'Parallel length',          'Lc', 'Długość części równoległej',   'Lc', 'Длина рабочей части',              'Lc');

-- Calculated parameter: original cross-section area (id 135178, which SampleTableBuilder reads).
INSERT INTO CalcList (ParamID, ParamName, UnitClass, UnitIndex, ModifyRule, ModifyType, IsSelected,
  displayName0, displaySymbol0, displayName1, displaySymbol1, displayName7, displaySymbol7, displayName8, displaySymbol8) VALUES
 (135178, 'Area', 18, 0, 40, 20, 1, '原始横截面积', 'S0', 'Original cross-section area', 'S0',
  'Pole przekroju początkowego', 'S0', 'Начальная площадь сечения', 'S0');

-- Results; Fm carries the feature dot on the curve (IsShowDot = 1). Fm is shown in kN (index 1).
INSERT INTO OutPutList (ParamID, ParamName, UnitClass, UnitIndex, ModifyRule, ModifyType, IsSelected, IsShowDot,
  displayName0, displaySymbol0, displayName1, displaySymbol1, displayName7, displaySymbol7, displayName8, displaySymbol8) VALUES
 (262154, 'MaxForce',          6, 1,   40, 20, 1, 1, '最大力',           'Fm',    'Maximum force',             'Fm',    'Siła maksymalna',                'Fm',    'Максимальная сила',              'Fm'),
 (262164, 'TensileStrength',   8, 0, 1010, 20, 1, 0, '抗拉强度',         'Rm',    'Tensile strength',          'Rm',    'Wytrzymałość na rozciąganie',    'Rm',    'Временное сопротивление',        'Rm'),
 (262174, 'ProofStrength',     8, 0, 1010, 20, 1, 0, '规定塑性延伸强度', 'Rp0.2', 'Proof strength',            'Rp0.2', 'Umowna granica plastyczności',   'Rp0.2', 'Условный предел текучести',      'Rp0.2'),
 (262184, 'Elongation',       10, 0,   30, 20, 1, 0, '断后伸长率',       'A',     'Elongation after fracture', 'A',     'Wydłużenie po rozerwaniu',       'A',     'Относительное удлинение',        'A');

-- Channels recorded per sample (IsSample = 1). 4096-4099 are columns of the curve tables; the
-- others are computed by ModuleChannelCal from ChannelCellList with FuncId:
--   65536 deformation = extensometer           (ChannelFuncDeform   0x4000C8 = 4194504)
--   65546 stress      = load / area            (ChannelFuncStress   0x4000F0 = 4194544)
--   65556 strain      = extensometer / gauge   (ChannelFuncStrain   0x4000D2 = 4194514; second
--                       cell = crosshead, used after an extensometer switch)
INSERT INTO ChannelList (channelid, IsSample, UnitClass, UnitIndex, FuncId, ChannelCellList,
  displayName0, displayName1, displayName7, displayName8) VALUES
 (4096,  1,  2, 0, 0,       '',              '时间',   'Time',        'Czas',          'Время'),
 (4097,  1,  6, 1, 0,       '',              '负荷',   'Load',        'Siła',          'Нагрузка'),
 (4098,  1,  3, 0, 0,       '',              '位移',   'Position',    'Przemieszczenie','Перемещение'),
 (4099,  1,  3, 0, 0,       '',              '引伸计', 'Extensometer','Ekstensometr',  'Экстензометр'),
 (65536, 1,  3, 0, 4194504, '20,4099',       '变形',   'Deformation', 'Odkształcenie', 'Деформация'),
 (65546, 1,  8, 0, 4194544, '20,4097',       '应力',   'Stress',      'Naprężenie',    'Напряжение'),
 (65556, 1, 10, 0, 4194514, '20,4099|20,4098','应变',  'Strain',      'Wydłużenie względne','Относительная деформация');

-- Which channel a parameter belongs to: the area turns load into stress; each result is a value
-- of the channel named here.
INSERT INTO CalParam VALUES (135178, 65546);
INSERT INTO ResultParam VALUES (262154, 4097), (262164, 65546), (262174, 65546), (262184, 65556);

-- Specimens and their material model (engineering stress over strain):
--   elastic  s = E e                          up to e_p = sp / E
--   plastic  s = sp + (rs - sp) x / (x + k)    x = e - e_p (saturating hardening)
--   necking  s *= 1 - 0.28 ((e - eu) / (ef - eu))^2   after uniform elongation eu, fracture at ef
-- a0 thickness, b0 width (mm); L0 gauge, Le extensometer base, Lc parallel length (mm);
-- kmach machine stiffness (N/mm) adds frame deflection to the crosshead position.
CREATE TEMP TABLE spec (TestNo INTEGER, SpecimenID TEXT, started INTEGER, material TEXT,
  b0 REAL, a0 REAL, L0 REAL, Le REAL, Lc REAL, E REAL, sp REAL, rs REAL, k REAL, eu REAL, ef REAL, kmach REAL);
INSERT INTO spec VALUES
 (1, 'S-001', 1735700400, 'Q355B', 20.02, 2.01, 80, 50, 120, 205000, 352, 648, 0.045, 0.170, 0.290, 60000),
 (2, 'S-002', 1735700700, 'Q355B', 19.98, 1.99, 80, 50, 120, 203000, 361, 659, 0.047, 0.162, 0.276, 60000),
 (3, 'S-003', 1735701000, 'Q355B', 20.05, 2.03, 80, 50, 120, 207000, 345, 637, 0.043, 0.178, 0.303, 60000);

-- Sampling, GB/T 228.1 method A style: 0.00025/s through the elastic range (a point every 0.2 s
-- up to e = 0.004), then 0.0067/s (a point every 0.125 s) until fracture, then four points of
-- the load falling away. Small deterministic noise on load and extensometer.
CREATE TEMP TABLE pts AS
WITH RECURSIVE steps(TestNo, i, t, e) AS (
    SELECT TestNo, 0, 0.0, 0.0 FROM spec
    UNION ALL
    SELECT s.TestNo, st.i + 1,
           CASE WHEN st.e < 0.004 THEN st.t + 0.2 ELSE st.t + 0.125 END,
           CASE WHEN st.e < 0.004 THEN st.e + 0.00025 * 0.2 ELSE st.e + 0.0067 * 0.125 END
    FROM steps st JOIN spec s ON s.TestNo = st.TestNo
    WHERE st.e < s.ef
),
stress AS (
    SELECT st.TestNo, st.i, st.t, st.e, s.*,
           CASE WHEN st.e <= s.sp / s.E THEN s.E * st.e
                ELSE s.sp + (s.rs - s.sp) * (st.e - s.sp / s.E) / ((st.e - s.sp / s.E) + s.k)
           END
           * CASE WHEN st.e <= s.eu THEN 1.0
                  ELSE 1.0 - 0.28 * ((st.e - s.eu) / (s.ef - s.eu)) * ((st.e - s.eu) / (s.ef - s.eu))
             END AS sigma
    FROM steps st JOIN spec s ON s.TestNo = st.TestNo
)
SELECT TestNo, i, t, e, sigma,
       sigma * b0 * a0 + ((i * 7919) % 11 - 5) * 0.6           AS load,
       e * Le + ((i * 104729) % 7 - 3) * 0.0004                 AS ext,
       e * Lc + sigma * b0 * a0 / kmach                          AS pos
FROM stress;

-- After fracture: load drops within four samples; the extensometer springs back elastically.
INSERT INTO pts (TestNo, i, t, e, sigma, load, ext, pos)
SELECT p.TestNo, p.i + d.n, p.t + 0.125 * d.n, p.e, p.sigma * d.f,
       p.load * d.f, p.ext - (1.0 - d.f) * p.sigma / s.E * s.Le, p.pos + 0.0067 * 0.125 * d.n * s.Lc
FROM pts p
JOIN spec s ON s.TestNo = p.TestNo
JOIN (SELECT 1 AS n, 0.35 AS f UNION ALL SELECT 2, 0.06 UNION ALL SELECT 3, 0.012 UNION ALL SELECT 4, 0.004) d
WHERE p.i = (SELECT max(i) FROM pts q WHERE q.TestNo = p.TestNo);

CREATE TABLE [1] ([4096] REAL, [4097] REAL, [4098] REAL, [4099] REAL);
CREATE TABLE [2] ([4096] REAL, [4097] REAL, [4098] REAL, [4099] REAL);
CREATE TABLE [3] ([4096] REAL, [4097] REAL, [4098] REAL, [4099] REAL);
INSERT INTO [1] SELECT round(t, 3), round(load, 2), round(pos, 4), round(ext, 4) FROM pts WHERE TestNo = 1 ORDER BY i;
INSERT INTO [2] SELECT round(t, 3), round(load, 2), round(pos, 4), round(ext, 4) FROM pts WHERE TestNo = 2 ORDER BY i;
INSERT INTO [3] SELECT round(t, 3), round(load, 2), round(pos, 4), round(ext, 4) FROM pts WHERE TestNo = 3 ORDER BY i;

INSERT INTO TestRunList (TestNo, SpecimenID, DeformSwitch, StartTime, FinishTime)
SELECT s.TestNo, s.SpecimenID, 0, s.started, s.started + CAST(ceil_t AS INTEGER) + 1
FROM spec s JOIN (SELECT TestNo, max(t) AS ceil_t FROM pts GROUP BY TestNo) m ON m.TestNo = s.TestNo;

-- Parameter values, one row per specimen and parameter. Text parameters use ParamText with a
-- NULL ParamValue.
INSERT INTO ParamValue (TestNo, ParamId, ParamValue, ParamText)
SELECT TestNo, 69632, NULL, material FROM spec
UNION ALL SELECT TestNo, 69682, b0, NULL FROM spec
UNION ALL SELECT TestNo, 69692, a0, NULL FROM spec
UNION ALL SELECT TestNo, 69712, L0, NULL FROM spec
UNION ALL SELECT TestNo, 69702, Le, NULL FROM spec
UNION ALL SELECT TestNo, 69722, Lc, NULL FROM spec
UNION ALL SELECT TestNo, 135178, round(b0 * a0, 4), NULL FROM spec;

-- Results evaluated on the stored curves:
--   Fm     maximum load (N);  Rm = Fm / S0 (MPa)
--   Rp0.2  stress at the first point whose plastic extension e - s/E reaches 0.2 %
--   A      strain at fracture (last point before the load drop) less its elastic part (mm/mm)
CREATE TEMP VIEW curve AS
SELECT 1 AS TestNo, rowid AS r, [4097] AS load, [4099] AS ext FROM [1]
UNION ALL SELECT 2, rowid, [4097], [4099] FROM [2]
UNION ALL SELECT 3, rowid, [4097], [4099] FROM [3];

INSERT INTO ParamValue (TestNo, ParamId, ParamValue, ParamText)
SELECT s.TestNo, 262154, round(max(c.load), 2), NULL
FROM spec s JOIN curve c ON c.TestNo = s.TestNo GROUP BY s.TestNo
UNION ALL
SELECT s.TestNo, 262164, round(max(c.load) / (s.b0 * s.a0), 2), NULL
FROM spec s JOIN curve c ON c.TestNo = s.TestNo GROUP BY s.TestNo
UNION ALL
SELECT s.TestNo, 262174,
       (SELECT round(c.load / (s.b0 * s.a0), 2) FROM curve c
         WHERE c.TestNo = s.TestNo AND c.ext / s.Le - c.load / (s.b0 * s.a0) / s.E >= 0.002
         ORDER BY c.r LIMIT 1), NULL
FROM spec s
UNION ALL
SELECT s.TestNo, 262184,
       (SELECT round(c.ext / s.Le - c.load / (s.b0 * s.a0) / s.E, 4) FROM curve c
         WHERE c.TestNo = s.TestNo ORDER BY c.r DESC LIMIT 1 OFFSET 4), NULL
FROM spec s;

COMMIT;
VACUUM;
SQL

chmod 644 -- "$tmp"
mv -f -- "$tmp" "$out"
trap - EXIT
echo "wrote $out"
