/*
 * Builds the fixed catalogue of playable cities as CityDef objects, entirely from literals.
 * Fourteen builder methods each fill a new CityDef with a display name, a map centre, a station
 * array and water polylines. All runs every builder and passes each result through With, which
 * stamps on a lowercase id and a CityRules value. ById finds a city by scanning a freshly built
 * All list, so each call of All or ById creates new city objects and nothing is cached between
 * calls.
 */
namespace Calritia.Sim
{
    // Data-driven city catalogue.
    public static class Cities
    {
        /// <summary>
        /// A const, so the compiler copies the value 400 into each caller's compiled code. Code in
        /// another assembly that reads UnlockAt keeps the old number until that assembly is
        /// rebuilt.
        /// </summary>
        public const int UnlockAt = 400;

        /// <summary>
        /// Each builder returns a new CityDef with Name, Center, Stations and Water filled in; Id
        /// stays unset and Rules default until All passes the city through With. Each StationDef
        /// takes a display name, map x and y, a Kind, then latitude and longitude. Map y rises with
        /// latitude and map x with longitude. For example, Vokzal sits at y -2.52 with latitude
        /// 40.76296, south of Eski şahar at y -0.27 with 40.78641. Stations are listed roughly by
        /// growing distance from the middle of the map, and the array keeps that order.
        /// </summary>
        public static CityDef Andijon() {
            // Each call creates a new CityDef and new station and water arrays. A caller can
            // therefore change the returned city or its arrays without affecting the next call or
            // another caller. The same holds for every builder in the class, since none of them
            // keeps a static instance.
            var c = new CityDef();
            // Name is the display text and keeps the Uzbek Latin letters. ById compares only Id,
            // which All sets separately, so a lookup by a Name such as Toşkent finds nothing. The
            // string literals throughout carry non-ASCII letters such as ş, ğ, ö and the ʼ in
            // Sanʼat, so the file's encoding must preserve them.
            c.Name = "Andijon";
            // Center is a map point, not a station; here it sits south-west of Eski şahar at
            // (-0.14, -0.27) rather than on it.
            c.Center = new P2(-0.3f, -0.6f);
            // Map x and y are written as float literals, while latitude and longitude have no
            // suffix and so are double literals. Writing a coordinate with an f would round it to
            // float precision, about seven significant digits, which can shift the fifth decimal
            // of a value like 72.34473. Map position and coordinates are separate arguments and
            // nothing here derives one from the other, so moving a station on the map leaves its
            // latitude and longitude as they were. The array index is the only ordering kept.
            c.Stations = new[] {
                new StationDef("Eski şahar", -0.14f, -0.27f, Kind.Bozor, 40.78641, 72.34473),
                new StationDef("Maşinasozlik instituti", -1.38f, -0.96f, Kind.Oqish, 40.78046, 72.33059),
                new StationDef("Navoiy boği", 1.07f, -0.47f, Kind.Ziyorat, 40.78491, 72.35479),
                new StationDef("Maydonbozor", -0.3f, 0.99f, Kind.Uy, 40.79725, 72.34346),
                new StationDef("Vokzal", 0.1f, -2.52f, Kind.Ish, 40.76296, 72.35057),
                new StationDef("Viloyat kasalxonasi", 1.23f, -2.11f, Kind.Shifo, 40.76694, 72.36136),
                new StationDef("Şarda universiteti", -1.37f, 1.43f, Kind.Oqish, 40.79988, 72.33094),
                new StationDef("Dehqonobod", -2.42f, 0.37f, Kind.Uy, 40.79146, 72.31737),
                new StationDef("Jalabek", -1.82f, -2.93f, Kind.Uy, 40.76131, 72.32313),
                new StationDef("Damariq", 1.46f, 1.81f, Kind.Uy, 40.80067, 72.36373),
                new StationDef("Qöşariq bozori", -0.46f, 2.38f, Kind.Bozor, 40.81046, 72.33765),
                new StationDef("Davlat universiteti", 2.67f, -0.09f, Kind.Oqish, 40.78948, 72.37338),
                new StationDef("Yangi bozor", 0.63f, -3.55f, Kind.Bozor, 40.75734, 72.35341),
                new StationDef("Mexanika zavodi", 2.34f, -2.45f, Kind.Ish, 40.76695, 72.36967),
                new StationDef("Sadda", -3.57f, 0.69f, Kind.Uy, 40.7945, 72.30223),
                new StationDef("Şahar şifoxonasi", -2.39f, 2.27f, Kind.Shifo, 40.81147, 72.31352),
                new StationDef("Böston", 3.16f, -1.63f, Kind.Uy, 40.77066, 72.38012),
                new StationDef("Andijon 2", 0.87f, 2.85f, Kind.Ish, 40.81407, 72.35549),
                new StationDef("Navruz Mall", 1.79f, -3.6f, Kind.Bozor, 40.75188, 72.3632),
                new StationDef("Uzumzor", -3.96f, -1.19f, Kind.Uy, 40.77815, 72.29225),
                new StationDef("2-mikrorayon", -0.2f, -4.42f, Kind.Uy, 40.74752, 72.34309),
                new StationDef("Bobur Arena", -1.54f, 3.06f, Kind.Ziyorat, 40.81363, 72.32917),
                new StationDef("Ekin-tikin", 3.5f, 0.85f, Kind.Uy, 40.79579, 72.38729),
                new StationDef("Pistamozor", 1.17f, -4.62f, Kind.Uy, 40.74484, 72.36185),
                new StationDef("Bolalar şifoxonasi", -1.28f, -4.86f, Kind.Shifo, 40.74249, 72.3329),
                new StationDef("Majmua bozori", -4.95f, -0.35f, Kind.Bozor, 40.78296, 72.28089),
                new StationDef("Jahon bozori", 0.88f, 4.02f, Kind.Bozor, 40.82555, 72.35623),
                new StationDef("Akvapark", 3.8f, -3.04f, Kind.Ziyorat, 40.75458, 72.39951),
                new StationDef("Tolmozor", -3.32f, 3.12f, Kind.Uy, 40.81647, 72.30545),
                new StationDef("Şörbuloq", 2.53f, -4.49f, Kind.Uy, 40.74598, 72.37565),
                new StationDef("Oqyor", -1.04f, 4.4f, Kind.Uy, 40.83215, 72.33142),
                new StationDef("Suvyulduz", -5.25f, 1.37f, Kind.Uy, 40.80296, 72.27116),
                new StationDef("Aeroport", -3.26f, -5.33f, Kind.Ish, 40.7271, 72.296),
                new StationDef("Guliston", 3.53f, 3.65f, Kind.Uy, 40.82631, 72.39346),
                new StationDef("Xartum", 4.47f, -4.14f, Kind.Uy, 40.74413, 72.40783),
                new StationDef("Yangi Andijon", 6.34f, 0.99f, Kind.Uy, 40.79869, 72.44273),
                new StationDef("Qişloq xöjaligi", -2.87f, 5.82f, Kind.Oqish, 40.85526, 72.3012),
                new StationDef("Andijon-Janubiy", 6.43f, -2.6f, Kind.Ish, 40.75656, 72.44768),
                new StationDef("Vatanparvar boği", 6.73f, -0.18f, Kind.Ziyorat, 40.78707, 72.44937),
                new StationDef("Boği Bobur", 5.54f, -5.79f, Kind.Ziyorat, 40.71400, 72.43819)
            };
            // Each WaterDef takes a name, a float and an ordered list of map points. The three
            // lines join at shared points: Andijonsoy ends at (-2, 5), the second point of Katta
            // Farğona kanali, and that canal starts at (-1.75, 5.25), which Qoradaryo passes
            // through. Moving a shared point in one line therefore needs the same change in the
            // other to keep them joined. Each segment runs horizontal, vertical or at 45 degrees
            // on a 0.25 step; for example, (6.25, -3.5) to (4.25, -1.5) moves 2 on each axis.
            c.Water = new[] {
                new WaterDef("Andijonsoy", 0.32f, new[]{new P2(40f,-3.5f),new P2(6.25f,-3.5f),new P2(4.25f,-1.5f),new P2(4.25f,-0.75f),new P2(3f,0.5f),new P2(2.5f,0.5f),new P2(1.75f,1.25f),new P2(0.25f,1.25f),new P2(0.25f,4.5f),new P2(-0.25f,5f),new P2(-2f,5f)}),
                new WaterDef("Katta Farğona kanali",0.42f,new[]{new P2(-1.75f,5.25f),new P2(-2f,5f),new P2(-2.5f,4.5f),new P2(-3.5f,4.5f),new P2(-6.25f,1.75f),new P2(-6.25f,-1.25f),new P2(-45f,-40f)}),
                new WaterDef("Qoradaryo",0.46f,new[]{new P2(-1.75f,40f),new P2(-1.75f,5.25f),new P2(-3.75f,5.25f),new P2(-5.75f,3.25f),new P2(-40f,3.25f)})
            };
            // The caller owns the returned object outright. Ends such as (40, -3.5) and (-45, -40)
            // in the water above lie far beyond the stations, which stay within 6.73 of the origin
            // on either axis.
            return c;
        }

        public static CityDef Buxoro() {
            var c = new CityDef();
            c.Name = "Buxoro";
            // The Center here is the same map point as the first station, Poyi Kalon at (0, 0), so
            // origin, centre and a station coincide. In Andijon, by contrast, the centre sits on
            // no station.
            c.Center = new P2(0f, 0f);
            // Forty-one stations. The city is wider east to west than north to south: x runs from
            // -7.8 at Çor Bakr to 7.5 at Hukumatobod, while y stays between -5.7 at Olotxona and
            // 6-mikrorayon and 5.55 at Sitorai Mohi Xosa.
            c.Stations = new[] {
                new StationDef("Poyi Kalon", 0f, 0f, Kind.Ziyorat, 39.77568, 64.41501),
                new StationDef("Ark", -0.9f, 0.7f, Kind.Ziyorat, 39.77789, 64.41109),
                new StationDef("Labi Hovuz", 1.05f, -0.45f, Kind.Ziyorat, 39.77316, 64.42026),
                new StationDef("Göziyon", -0.3f, -1.4f, Kind.Uy, 39.77009, 64.41352),
                new StationDef("Samarqand darvoza", 1.1f, 1.75f, Kind.Uy, 39.78307, 64.42102),
                new StationDef("Tibbiyot instituti", 1.75f, -1.35f, Kind.Oqish, 39.77085, 64.42414),
                new StationDef("Çor Minor", 2.2f, -0.3f, Kind.Ziyorat, 39.77484, 64.42738),
                new StationDef("Viloyat şifoxonasi", -1.2f, -2.15f, Kind.Shifo, 39.76612, 64.408),
                new StationDef("Kolxoz bozori", -2.35f, 0.9f, Kind.Bozor, 39.77977, 64.40155),
                new StationDef("Bolalar şifoxonasi", 2.4f, 0.85f, Kind.Shifo, 39.77913, 64.42906),
                new StationDef("Otbozor", -0.45f, 2.6f, Kind.Uy, 39.78750, 64.41241),
                new StationDef("Perinatal markaz", -0.55f, -3.3f, Kind.Shifo, 39.75972, 64.41144),
                new StationDef("Buxoro universiteti", 0.95f, -3.25f, Kind.Oqish, 39.75984, 64.42109),
                new StationDef("Trikotaj fabrikasi", -2.9f, -2f, Kind.Ish, 39.76564, 64.39443),
                new StationDef("2-mikrorayon", 2.7f, -2.45f, Kind.Uy, 39.76342, 64.43269),
                new StationDef("Avtovokzal", 0.75f, 3.8f, Kind.Ish, 39.79478, 64.41999),
                new StationDef("Şimoliy mikrorayon", 4.15f, 1.45f, Kind.Uy, 39.78350, 64.44425),
                new StationDef("Şergiron", -4.05f, -1.85f, Kind.Uy, 39.76576, 64.38867),
                new StationDef("Xonabod", -4.45f, 1.15f, Kind.Uy, 39.78207, 64.38306),
                new StationDef("Pedagogika instituti", -0.65f, -4.6f, Kind.Oqish, 39.74998, 64.41023),
                new StationDef("4-mikrorayon", 2.1f, -4.15f, Kind.Uy, 39.75235, 64.43031),
                new StationDef("5-çi bozorça", 0.5f, -4.7f, Kind.Bozor, 39.74895, 64.41847),
                new StationDef("Mol bozori", -0.85f, 4.65f, Kind.Bozor, 39.80208, 64.40878),
                new StationDef("Karvon bozori", 1.5f, 5.05f, Kind.Bozor, 39.80618, 64.42680),
                new StationDef("Şarq", 5.05f, -1.75f, Kind.Uy, 39.76509, 64.45478),
                new StationDef("Irrigatsiya instituti", 5.45f, -0.3f, Kind.Oqish, 39.77372, 64.45832),
                new StationDef("7-mikrorayon", -1.35f, -5.5f, Kind.Uy, 39.74112, 64.40414),
                new StationDef("Tutixuş", -3.25f, 4.65f, Kind.Uy, 39.80476, 64.38869),
                new StationDef("Ötror", -2.6f, -5.05f, Kind.Uy, 39.74400, 64.39382),
                new StationDef("Olotxona", -0.05f, -5.7f, Kind.Uy, 39.73841, 64.41584),
                new StationDef("Töqimaçilik kombinati", 3.95f, -4.45f, Kind.Ish, 39.74646, 64.44799),
                new StationDef("6-mikrorayon", 1.85f, -5.7f, Kind.Uy, 39.73730, 64.43090),
                new StationDef("Ğişt zavodi", -4.6f, 4.05f, Kind.Ish, 39.80229, 64.37585),
                new StationDef("Töqimaçi bozori", 3.25f, -5.35f, Kind.Bozor, 39.74005, 64.44410),
                new StationDef("Kaltarobod", 4.5f, 4.4f, Kind.Uy, 39.80536, 64.45439),
                new StationDef("Sitorai Mohi Xosa", 3.0f, 5.55f, Kind.Ziyorat, 39.81295, 64.44123),
                new StationDef("Özbakon", -6.35f, 0.45f, Kind.Uy, 39.77889, 64.35905),
                new StationDef("Buxoro-2", 5.45f, -3.55f, Kind.Ish, 39.75114, 64.46354),
                new StationDef("Aeroport", 6.6f, -1.3f, Kind.Ish, 39.76632, 64.47548),
                new StationDef("Hukumatobod", 7.5f, -0.15f, Kind.Uy, 39.77438, 64.49036),
                new StationDef("Çor Bakr", -7.8f, -0.15f, Kind.Ziyorat, 39.77431, 64.33433)
            };
            // A single water line. It enters from (41.75, 40), far outside the stations, and runs
            // diagonally down to (7.75, 6), a leg of 34 on each axis. It then bends west through
            // the town and stops at (-2.75, 2), inside the area the stations cover, so one of its
            // ends lies on the map. The trailing comma after the last WaterDef is allowed in a C#
            // array initializer and adds no element.
            c.Water = new[] {
                new WaterDef("Çor Bakr kanali",0.34f,new[]{new P2(41.75f,40f),new P2(7.75f,6f),new P2(7.75f,4.25f),new P2(5.75f,2.25f),new P2(5.25f,2.25f),new P2(4.25f,3.25f),new P2(-0.75f,3.25f),new P2(-2f,2f),new P2(-2.75f,2f)}),
            };
            return c;
        }

        public static CityDef Fargona() {
            var c = new CityDef();
            // Display name with ğ; All gives this city the ASCII id fargona, so the two strings
            // differ in a letter as well as in case.
            c.Name = "Farğona";
            // The Center lies between Flagman at (-0.6, -1.65) and Al-Farğoniy boği at (0.1, -0.4)
            // but on neither. No station in this city sits at the origin.
            c.Center = new P2(-0.5f, -0.9f);
            // Forty stations. Names such as Aeroport, Bolalar şifoxonasi and Viloyat şifoxonasi
            // also appear in other cities' arrays, so a station name alone does not identify a
            // city. Which city a station belongs to comes only from which builder's array holds
            // it.
            c.Stations = new[] {
                new StationDef("Flagman", -0.6f, -1.65f, Kind.Bozor, 40.37812, 71.77751),
                new StationDef("Al-Farğoniy boği", 0.1f, -0.4f, Kind.Ziyorat, 40.38816, 71.78143),
                new StationDef("FarDU", -1.05f, -0.2f, Kind.Oqish, 40.38721, 71.77555),
                new StationDef("Şodiyona", -2f, -1.35f, Kind.Uy, 40.37957, 71.76122),
                new StationDef("Bolalar şifoxonasi", 0.4f, -2.25f, Kind.Shifo, 40.37188, 71.78149),
                new StationDef("Markaziy bozor", 0.7f, 0.6f, Kind.Bozor, 40.39072, 71.78827),
                new StationDef("Şahar şifoxonasi", 1.55f, -0.2f, Kind.Shifo, 40.38925, 71.79421),
                new StationDef("Farğona 1 vokzali", -2.15f, 0.9f, Kind.Ish, 40.39511, 71.75479),
                new StationDef("KIUF", 0.05f, -3.35f, Kind.Oqish, 40.36181, 71.78273),
                new StationDef("Istiqlol stadioni", -2.9f, 0f, Kind.Ziyorat, 40.39053, 71.74972),
                new StationDef("Sanʼat saroyi", 2.05f, -1.8f, Kind.Ziyorat, 40.37568, 71.80082),
                new StationDef("Oqariq", 1.2f, -3.2f, Kind.Uy, 40.36171, 71.79413),
                new StationDef("Yangi Çek masjidi", 1.8f, 0.95f, Kind.Ziyorat, 40.39520, 71.79448),
                new StationDef("Aeroport", -2.45f, -3.3f, Kind.Ish, 40.35822, 71.75132),
                new StationDef("Vatniy", 2.8f, -0.9f, Kind.Uy, 40.38060, 71.80923),
                new StationDef("Örmonçilar", -1.55f, -4.05f, Kind.Uy, 40.35086, 71.76180),
                new StationDef("Yormozor", -3.3f, 1.2f, Kind.Uy, 40.40265, 71.74471),
                new StationDef("Çekşöra", -4.15f, -0.7f, Kind.Uy, 40.38401, 71.72821),
                new StationDef("Afrosiyob", 0.1f, -4.55f, Kind.Uy, 40.34730, 71.78226),
                new StationDef("Sovurbuloq", 1.1f, 2.55f, Kind.Uy, 40.41155, 71.79375),
                new StationDef("Tibbiyot instituti", 2.95f, -2.5f, Kind.Oqish, 40.37098, 71.81442),
                new StationDef("Sohibkor", 1.4f, -4.35f, Kind.Uy, 40.35119, 71.79985),
                new StationDef("Şodlik", -2.85f, 2.3f, Kind.Uy, 40.41092, 71.74716),
                new StationDef("Texnika universiteti", -0.45f, 3.15f, Kind.Oqish, 40.42176, 71.77220),
                new StationDef("Nafosat", 2.6f, -3.7f, Kind.Uy, 40.35402, 71.81554),
                new StationDef("Töqimaçilik kombinati", 3.75f, -1.65f, Kind.Ish, 40.37292, 71.82467),
                new StationDef("Beşbola", 3f, 1.75f, Kind.Uy, 40.40671, 71.81745),
                new StationDef("Qirguli bozori", -1.6f, 3.45f, Kind.Bozor, 40.43070, 71.75756),
                new StationDef("Azot", 0.75f, 3.9f, Kind.Ish, 40.43596, 71.79334),
                new StationDef("Maşina bozori", -0.1f, -5.95f, Kind.Bozor, 40.31812, 71.77965),
                new StationDef("Qirguli", -0.8f, 4.3f, Kind.Uy, 40.43465, 71.76693),
                new StationDef("Viloyat şifoxonasi", -2.65f, 3.9f, Kind.Shifo, 40.43013, 71.74757),
                new StationDef("Hayvonot boği", 3.9f, -3.9f, Kind.Ziyorat, 40.35366, 71.83744),
                new StationDef("Abdulla Qodiriy", 4.65f, -2.95f, Kind.Uy, 40.36116, 71.84926),
                new StationDef("Yangi Marğilon", -4.45f, 3.15f, Kind.Uy, 40.43134, 71.71724),
                new StationDef("Baraxolka", -1.85f, 4.8f, Kind.Bozor, 40.44614, 71.75355),
                new StationDef("Farğona IEM", 0.25f, 4.95f, Kind.Ish, 40.44759, 71.78022),
                new StationDef("Qöçqorçi", 5.45f, -0.7f, Kind.Uy, 40.38324, 71.86055),
                new StationDef("Marğilon vokzali", -3.8f, 4.15f, Kind.Ish, 40.44258, 71.72309),
                new StationDef("Neft zavodi", 1.4f, 4.9f, Kind.Ish, 40.44695, 71.79630)
            };
            // Marğilonsoy appears as two separate WaterDefs with the same name. The first piece
            // ends at (-3.25, 4.75) and the second starts at (-4, 4.75); Janubiy Farğona kanali
            // passes through both points, so the stretch between them exists only as part of the
            // canal. Isfayramsoy ends at (2, 5.5), which the canal lists on its straight run from
            // (40, 5.5) to (-2, 5.5). Deleting that point as a bendless vertex would leave
            // Isfayramsoy's end off the canal. Code that groups water by name receives two
            // Marğilonsoy entries.
            c.Water = new[] {
                new WaterDef("Marğilonsoy",0.36f,new[]{new P2(2.5f,-40f),new P2(2.5f,-4.5f),new P2(1.75f,-3.75f),new P2(1.75f,-2.5f),new P2(1.5f,-2.25f),new P2(1.5f,-1f),new P2(-0.75f,1.25f),new P2(-1.5f,1.25f),new P2(-2.25f,2f),new P2(-2.25f,2.75f),new P2(-3.25f,3.75f),new P2(-3.25f,4.75f)}),
                new WaterDef("Marğilonsoy",0.36f,new[]{new P2(-4f,4.75f),new P2(-39.25f,40f)}),
                new WaterDef("Janubiy Farğona kanali",0.42f,new[]{new P2(40f,5.5f),new P2(2f,5.5f),new P2(-2f,5.5f),new P2(-2.75f,4.75f),new P2(-3.25f,4.75f),new P2(-4f,4.75f),new P2(-40f,-31.25f)}),
                new WaterDef("Isfayramsoy",0.3f,new[]{new P2(40f,-37.5f),new P2(4.5f,-2f),new P2(4.5f,1.5f),new P2(2f,4f),new P2(2f,5.5f)})
            };
            return c;
        }

        public static CityDef Guliston() {
            var c = new CityDef();
            c.Name = "Guliston";
            // The Center (-0.5, 0.5) is near Olim Xöjayev teatri at (-0.45, 0), the first station,
            // but not on it.
            c.Center = new P2(-0.5f, 0.5f);
            // Thirty-nine stations. The east–west span is set by two outliers: Navröz at x -7,
            // while no other station here goes below -4.55, and Yulduz at 5.9, while the next
            // furthest east is Zarbdor at 3.5.
            c.Stations = new[] {
                new StationDef("Olim Xöjayev teatri", -0.45f, 0f, Kind.Ziyorat, 40.49441, 68.77664),
                new StationDef("Hokimiyat", -0.25f, 1.1f, Kind.Ish, 40.49837, 68.77708),
                new StationDef("Istirohat boği", 0.65f, 0.4f, Kind.Ziyorat, 40.49805, 68.78185),
                new StationDef("Sahovat", -1.35f, 1.4f, Kind.Bozor, 40.50299, 68.77223),
                new StationDef("Baraka bozori", -1.1f, -0.95f, Kind.Bozor, 40.49212, 68.77131),
                new StationDef("1-mavze", 0.05f, -1f, Kind.Uy, 40.49104, 68.77854),
                new StationDef("Vokzal", -2.25f, 0.6f, Kind.Ish, 40.49617, 68.76487),
                new StationDef("Kiyim bozori", -2.15f, -0.55f, Kind.Bozor, 40.49296, 68.76632),
                new StationDef("Quriliş texnikumi", -0.95f, 2.45f, Kind.Oqish, 40.51087, 68.76936),
                new StationDef("GulDU", 0.8f, 2.2f, Kind.Oqish, 40.50611, 68.78324),
                new StationDef("Şahar kasalxonasi", 1.8f, 0.45f, Kind.Shifo, 40.49739, 68.78853),
                new StationDef("Ahillik", -0.9f, -2.15f, Kind.Uy, 40.48073, 68.77236),
                new StationDef("Vodnik", 0.6f, -2f, Kind.Uy, 40.48145, 68.78231),
                new StationDef("Uluğ yöl", -3.15f, 1.4f, Kind.Uy, 40.50309, 68.75330),
                new StationDef("Sanʼat kolleji", -3.25f, -0.1f, Kind.Oqish, 40.49308, 68.75354),
                new StationDef("4-mavze", 0.3f, 3.3f, Kind.Uy, 40.51523, 68.78187),
                new StationDef("3-mavze", -1.45f, 3.45f, Kind.Uy, 40.51574, 68.76762),
                new StationDef("6-mavze", 1.9f, 2.5f, Kind.Uy, 40.51164, 68.79268),
                new StationDef("At-Termiziy masjidi", -2.85f, 2.6f, Kind.Ziyorat, 40.51518, 68.75637),
                new StationDef("Nurafşon", 2.05f, -1.8f, Kind.Uy, 40.48255, 68.79777),
                new StationDef("Yangi bozor", 0f, -2.95f, Kind.Bozor, 40.47654, 68.77968),
                new StationDef("Pedagogika instituti", 1.4f, 3.5f, Kind.Oqish, 40.51520, 68.79095),
                new StationDef("5-mavze", -0.5f, 4.1f, Kind.Uy, 40.52038, 68.77533),
                new StationDef("Döstlik qörğoni", 3f, -0.5f, Kind.Uy, 40.49047, 68.80647),
                new StationDef("Şoşilinç tibbiy yordam", -2.55f, 3.7f, Kind.Shifo, 40.52094, 68.76087),
                new StationDef("Ğijduvoniy masjidi", 1.55f, -2.8f, Kind.Ziyorat, 40.47646, 68.79526),
                new StationDef("Mol bozori", -4.55f, 0.35f, Kind.Bozor, 40.49618, 68.73630),
                new StationDef("Qarapçi", 3.15f, -2f, Kind.Uy, 40.47899, 68.80862),
                new StationDef("Bek Metall", 2.5f, 3.8f, Kind.Ish, 40.52102, 68.80220),
                new StationDef("Mili Teks", -1.1f, 5.05f, Kind.Ish, 40.53087, 68.76920),
                new StationDef("Zarbdor", 3.5f, 3f, Kind.Uy, 40.51599, 68.81395),
                new StationDef("Yangi avlod", 0.05f, -4.25f, Kind.Uy, 40.46062, 68.78003),
                new StationDef("Uluğobod qörğoni", -2.45f, 4.9f, Kind.Ziyorat, 40.53293, 68.75662),
                new StationDef("Yuqumli kasalliklar", -1f, -4.65f, Kind.Shifo, 40.45778, 68.77050),
                new StationDef("Uluğobod", -2.05f, 5.95f, Kind.Uy, 40.53800, 68.75726),
                new StationDef("Birlaşgan", 1.45f, 5.9f, Kind.Uy, 40.54074, 68.79534),
                new StationDef("Yulduz", 5.9f, 0.15f, Kind.Uy, 40.49423, 68.84043),
                new StationDef("Boyovut bekati", 0.05f, -5.95f, Kind.Ish, 40.44164, 68.78103),
                new StationDef("Navröz", -7f, 0.4f, Kind.Uy, 40.49627, 68.70101)
            };
            // One line crossing the whole map. It enters at (40, -1.25), runs west to (2, -1.25),
            // then steps north-west through the middle past (-0.5, 2.75) and (-1.5, 4.25). Its
            // last leg, from (-4.75, 5) to (-39.75, 40), moves 35 on each axis and so keeps the
            // 45-degree rule.
            c.Water = new[] {
                new WaterDef("Döstlik",0.4f,new[]{new P2(40f,-1.25f),new P2(2f,-1.25f),new P2(1.5f,-0.75f),new P2(1.5f,0f),new P2(1.25f,0.25f),new P2(1.25f,1f),new P2(-0.5f,2.75f),new P2(-0.5f,3.25f),new P2(-1.5f,4.25f),new P2(-3.5f,4.25f),new P2(-4.25f,5f),new P2(-4.75f,5f),new P2(-39.75f,40f)})
            };
            return c;
        }

        public static CityDef Jizzax() {
            var c = new CityDef();
            c.Name = "Jizzax";
            // The Center (0.3, 0.4) is offset from Pedagogika universiteti, the station at the
            // origin.
            c.Center = new P2(0.3f, 0.4f);
            // Thirty-nine stations, all placed on steps of 0.02. Osiyo bozori at x 8.08 lies
            // further from the origin on either axis than any station in any builder in this
            // class; the west end is Kuyovboşi at -6.52.
            c.Stations = new[] {
                new StationDef("Pedagogika universiteti", 0f, 0f, Kind.Oqish, 40.13149, 67.82745),
                new StationDef("Öratepalik", 0.98f, 1.16f, Kind.Uy, 40.13870, 67.83557),
                new StationDef("Politexnika instituti", 1.44f, -0.22f, Kind.Oqish, 40.12980, 67.83889),
                new StationDef("Tez yordam markazi", 0.58f, -1f, Kind.Shifo, 40.12781, 67.83077),
                new StationDef("Milliy universitet", -0.88f, 1.24f, Kind.Oqish, 40.13937, 67.81991),
                new StationDef("Sayiljoyi", -1.18f, -0.04f, Kind.Uy, 40.13142, 67.81783),
                new StationDef("Qozon universiteti", -0.66f, 2.54f, Kind.Oqish, 40.14862, 67.82004),
                new StationDef("Ravalliq", 2.1f, 2.16f, Kind.Uy, 40.14670, 67.84666),
                new StationDef("Şarof Raşidov muzeyi", -1.7f, 2.06f, Kind.Ziyorat, 40.14526, 67.81473),
                new StationDef("Istiqlol boği", -0.8f, -2.32f, Kind.Ziyorat, 40.11707, 67.82340),
                new StationDef("Söğdiyona stadioni", 0.34f, -2.48f, Kind.Ziyorat, 40.11493, 67.82865),
                new StationDef("Eski şahar bozori", 0.36f, 3.44f, Kind.Bozor, 40.15679, 67.83078),
                new StationDef("Bolalar şifoxonasi", 1.78f, -2.4f, Kind.Shifo, 40.11546, 67.84692),
                new StationDef("Ittifoq", 2.86f, -1.86f, Kind.Uy, 40.11451, 67.85912),
                new StationDef("Töqçilik", 3.98f, 0.52f, Kind.Uy, 40.13565, 67.86681),
                new StationDef("Toşkentlik", -2.48f, 3.4f, Kind.Uy, 40.15804, 67.80264),
                new StationDef("Zilol", 0.92f, 4.52f, Kind.Uy, 40.16836, 67.83920),
                new StationDef("Kök bozor", 0.78f, -3.62f, Kind.Bozor, 40.10226, 67.83887),
                new StationDef("Perinatal markaz", 4.0f, -1.66f, Kind.Shifo, 40.11533, 67.86754),
                new StationDef("Gandumtoş", -4.04f, 0.1f, Kind.Uy, 40.13324, 67.79096),
                new StationDef("Mölkanlik", -0.4f, 4.8f, Kind.Uy, 40.17099, 67.82328),
                new StationDef("Jizzax tekstil", 2.08f, 4.62f, Kind.Ish, 40.16969, 67.84879),
                new StationDef("Yoşlik", 3.6f, -2.74f, Kind.Bozor, 40.11132, 67.86238),
                new StationDef("Qaliya", 2.78f, -3.56f, Kind.Uy, 40.10551, 67.85970),
                new StationDef("Vokzal", 1.76f, -4.26f, Kind.Ish, 40.09821, 67.84245),
                new StationDef("Boğişamol", -1.28f, -4.18f, Kind.Ziyorat, 40.09595, 67.81414),
                new StationDef("Don mahsulotlari", 5.28f, -1.2f, Kind.Ish, 40.12091, 67.88750),
                new StationDef("Qaliyatepa", 4.82f, -2.56f, Kind.Ziyorat, 40.10993, 67.88068),
                new StationDef("Xayrobod", 0.86f, -5f, Kind.Uy, 40.09110, 67.83892),
                new StationDef("Akkumulyator zavodi", 5.92f, 0.68f, Kind.Ish, 40.13686, 67.89883),
                new StationDef("BYD zavodi", 5.76f, 2.1f, Kind.Ish, 40.15092, 67.89661),
                new StationDef("Avtovokzal", 4.3f, -3.84f, Kind.Ish, 40.09712, 67.87927),
                new StationDef("Amir Temur", -4f, -3.64f, Kind.Uy, 40.10014, 67.78282),
                new StationDef("Qanğli", 6.5f, -0.32f, Kind.Uy, 40.12940, 67.90768),
                new StationDef("Söloqli", 5.44f, -3.6f, Kind.Uy, 40.09712, 67.89061),
                new StationDef("Tuyoqli", 2.68f, -5.94f, Kind.Uy, 40.07397, 67.86103),
                new StationDef("Kuyovboşi", -6.52f, 1.88f, Kind.Uy, 40.14999, 67.74464),
                new StationDef("Hamzaobod", 6.86f, -2.54f, Kind.Uy, 40.10529, 67.91922),
                new StationDef("Osiyo bozori", 8.08f, -2.86f, Kind.Bozor, 40.09883, 67.94334)
            };
            // Sangzor enters from the west at (-40, -4.25) and runs east under the southern
            // stations to (-0.25, -4.25). It turns north to (-0.25, -2), then works back
            // north-west in short steps and leaves straight up from (-5.5, 3.25) to (-5.5, 40).
            // Both ends are well off the station area, and the line joins no other water.
            c.Water = new[] {
                new WaterDef("Sangzor",0.4f,new[]{new P2(-40f,-4.25f),new P2(-3f,-4.25f),new P2(-2.5f,-4.75f),new P2(-0.75f,-4.75f),new P2(-0.25f,-4.25f),new P2(-0.25f,-2f),new P2(-0.5f,-1.75f),new P2(-1.75f,-1.75f),new P2(-2.25f,-1.25f),new P2(-2.25f,-1f),new P2(-3.5f,0.25f),new P2(-3.5f,0.75f),new P2(-4.25f,1.5f),new P2(-4.25f,2f),new P2(-5.5f,3.25f),new P2(-5.5f,40f)})
            };
            return c;
        }

        public static CityDef Namangan() {
            var c = new CityDef();
            c.Name = "Namangan";
            // The Center (-0.4, -0.3) sits south-west of Bobur boği, the station at the origin.
            c.Center = new P2(-0.4f, -0.3f);
            // Thirty-nine stations, spread from Aeroport at x -7.85 in the west to Qörğonça at
            // 6.15 in the east. Aeroport is the second-furthest station from the origin on either
            // axis across all builders here, after Jizzax's Osiyo bozori.
            c.Stations = new[] {
                new StationDef("Bobur boği", 0f, 0f, Kind.Ziyorat, 40.99679, 71.67197),
                new StationDef("Sardoba", -0.75f, -0.85f, Kind.Bozor, 40.99184, 71.66649),
                new StationDef("Pedagogika instituti", 0.15f, 1.1f, Kind.Oqish, 41.00233, 71.67471),
                new StationDef("Viloyat şifoxonasi", -1.25f, 1.05f, Kind.Shifo, 41.00334, 71.66139),
                new StationDef("Boburşoh", 1.1f, -0.9f, Kind.Uy, 40.99110, 71.68090),
                new StationDef("Zarkent", -1.9f, -1.05f, Kind.Uy, 40.98989, 71.65551),
                new StationDef("Damboğ", -0.15f, -2f, Kind.Uy, 40.98370, 71.67060),
                new StationDef("Çorsu", 1.15f, 0.6f, Kind.Bozor, 41.00112, 71.67955),
                new StationDef("Vokzal", -2.85f, 0.2f, Kind.Ish, 40.99959, 71.64403),
                new StationDef("Farovon", -1.75f, -3f, Kind.Uy, 40.97483, 71.65518),
                new StationDef("Otavalixon masjidi", 2.1f, 1.4f, Kind.Ziyorat, 41.00576, 71.69021),
                new StationDef("Kardiologiya", -3.4f, -1.1f, Kind.Shifo, 40.98877, 71.63901),
                new StationDef("Yangibozor", -3.4f, 1.5f, Kind.Bozor, 41.00795, 71.63825),
                new StationDef("Nestle", 0.85f, -3.65f, Kind.Ish, 40.96925, 71.68025),
                new StationDef("Donmahsulot", -4f, 0.1f, Kind.Ish, 40.99725, 71.63321),
                new StationDef("NamDU", 2.95f, -2.05f, Kind.Oqish, 40.98147, 71.70111),
                new StationDef("Çamanzor", -0.7f, 3.7f, Kind.Uy, 41.02447, 71.66519),
                new StationDef("Taxtaköprik", 3.45f, 1.05f, Kind.Bozor, 41.00471, 71.70592),
                new StationDef("Yuqumli kasalliklar", 3.65f, -0.9f, Kind.Shifo, 40.99037, 71.70902),
                new StationDef("Ğirvon", -4.5f, -0.9f, Kind.Uy, 40.98922, 71.62281),
                new StationDef("Qöqonqişloq", -1.15f, -4.4f, Kind.Uy, 40.96108, 71.65956),
                new StationDef("Afsonalar vodiysi", -4.95f, 0.8f, Kind.Ziyorat, 41.00311, 71.61779),
                new StationDef("Navbahor", 0.1f, -5.1f, Kind.Uy, 40.95399, 71.67288),
                new StationDef("Lola bozori", 3.9f, -2.65f, Kind.Bozor, 40.97493, 71.71434),
                new StationDef("Oromgoh", -3.3f, 3.8f, Kind.Uy, 41.02786, 71.63548),
                new StationDef("Töqimaçilik instituti", -5.4f, -1.6f, Kind.Oqish, 40.98363, 71.61028),
                new StationDef("Xonobod", -4.2f, -4f, Kind.Uy, 40.96083, 71.62201),
                new StationDef("5-mikrorayon", -5.9f, 0.05f, Kind.Uy, 40.99735, 71.60093),
                new StationDef("Qumqörğon", 3.9f, -3.85f, Kind.Uy, 40.96310, 71.71660),
                new StationDef("Işonç", 1.15f, 5.2f, Kind.Uy, 41.04238, 71.68508),
                new StationDef("Istiqlol masjidi", 5.4f, 1.25f, Kind.Ziyorat, 41.00759, 71.73402),
                new StationDef("Texnika universiteti", -6.3f, 1.6f, Kind.Oqish, 41.01213, 71.59284),
                new StationDef("Namangan tekstil", -6.6f, -0.85f, Kind.Ish, 40.98783, 71.59085),
                new StationDef("Sanoat", 4.65f, 3.65f, Kind.Uy, 41.03000, 71.72743),
                new StationDef("Qörğonça", 6.15f, -2.65f, Kind.Uy, 40.97042, 71.75044),
                new StationDef("Maşina bozori", 3.15f, 5.8f, Kind.Bozor, 41.05264, 71.71205),
                new StationDef("Maşad", 6.1f, 3.2f, Kind.Uy, 41.02830, 71.75103),
                new StationDef("Yangi Özbekiston boği", -7.8f, 0.5f, Kind.Ziyorat, 41.00238, 71.56127),
                new StationDef("Aeroport", -7.85f, -1.15f, Kind.Ish, 40.98419, 71.55885)
            };
            // Namangansoy crosses both canals at points each canal lists even though the point
            // adds no bend. It runs straight down x 0 through (0, 5.75), a vertex of Katta
            // Namangan kanali between (1.75, 5.75) and (-0.75, 5). It then reaches (0, 2.75), a
            // vertex of Şimoliy Farğona kanali between (1.75, 2.75) and (-0.25, 2.75). Removing
            // either vertex would leave the crossing off that canal's point list. The canals enter
            // from x 40 in the east; one leaves south-west to (-44, -40) and the other north-west
            // to (-40.25, 40).
            c.Water = new[] {
                new WaterDef("Şimoliy Farğona kanali",0.44f,new[]{new P2(40f,3.25f),new P2(8f,3.25f),new P2(7f,4.25f),new P2(4.25f,4.25f),new P2(3.75f,3.75f),new P2(2.75f,3.75f),new P2(1.75f,2.75f),new P2(0f,2.75f),new P2(-0.25f,2.75f),new P2(-1.25f,1.75f),new P2(-1.75f,1.75f),new P2(-2.75f,0.75f),new P2(-4.25f,0.75f),new P2(-7.25f,-2.25f),new P2(-7.25f,-3.25f),new P2(-44f,-40f)}),
                new WaterDef("Namangansoy",0.3f,new[]{new P2(0f,40f),new P2(0f,5.75f),new P2(0f,2.75f),new P2(2.75f,0f),new P2(3f,-0.25f),new P2(3.75f,-0.25f),new P2(4.75f,-1.25f),new P2(4.75f,-2f),new P2(5.75f,-3f),new P2(5.75f,-40f)}),
                new WaterDef("Katta Namangan kanali",0.36f,new[]{new P2(40f,5.25f),new P2(2.25f,5.25f),new P2(1.75f,5.75f),new P2(0f,5.75f),new P2(-0.75f,5f),new P2(-0.75f,4.5f),new P2(-1.25f,4f),new P2(-1.5f,4f),new P2(-2.25f,3.25f),new P2(-4.5f,3.25f),new P2(-5.25f,4f),new P2(-5.25f,5f),new P2(-40.25f,40f)})
            };
            return c;
        }

        public static CityDef Navoiy() {
            var c = new CityDef();
            c.Name = "Navoiy";
            // The Center (0.4, -0.4) matters for reading the order below. 7-mikrorayon is listed
            // first even though Alişer Navoiy boği sits nearer the origin (0.15 against about
            // 1.04). Measured from this centre, the two distances are about 0.61 and 0.68, so
            // 7-mikrorayon is then the nearer one.
            c.Center = new P2(0.4f, -0.4f);
            // Forty stations. The northern ones reach y 4.9 at Köhna qörğon and Molbozor, which
            // keeps them south of the water line below.
            c.Stations = new[] {
                new StationDef("7-mikrorayon", 1f, -0.3f, Kind.Uy, 40.11122, 65.37316),
                new StationDef("Alişer Navoiy boği", -0.15f, 0f, Kind.Ziyorat, 40.11347, 65.36551),
                new StationDef("Şahar köli", 0.15f, -1.1f, Kind.Ziyorat, 40.10745, 65.36633),
                new StationDef("Yangi bozor", 2f, -0.85f, Kind.Bozor, 40.10903, 65.37965),
                new StationDef("9-mikrorayon", 0.4f, 1.35f, Kind.Uy, 40.12090, 65.36798),
                new StationDef("10-mikrorayon", -0.7f, 1f, Kind.Uy, 40.11885, 65.36079),
                new StationDef("NKMK", -0.6f, -1.95f, Kind.Ish, 40.10170, 65.36335),
                new StationDef("1-mikrorayon", 0.5f, -2.25f, Kind.Uy, 40.09952, 65.37104),
                new StationDef("Navoiy universiteti", 1.65f, 1.3f, Kind.Oqish, 40.12089, 65.37893),
                new StationDef("Markaziy stadion", 2.4f, 0.45f, Kind.Ziyorat, 40.11653, 65.38424),
                new StationDef("Farhod saroyi", 1.65f, -2.4f, Kind.Ziyorat, 40.09443, 65.38033),
                new StationDef("Konçilik universiteti", 2.75f, -2.1f, Kind.Oqish, 40.09823, 65.38619),
                new StationDef("Qosim Şayx", 0.3f, 2.65f, Kind.Ziyorat, 40.13343, 65.36791),
                new StationDef("Şifokorlar şaharçasi", 0.9f, -3.55f, Kind.Shifo, 40.08732, 65.37457),
                new StationDef("Yoşlik", 3.65f, -0.05f, Kind.Uy, 40.11319, 65.39901),
                new StationDef("Guliston bozori", 2.15f, -3.4f, Kind.Bozor, 40.09136, 65.38198),
                new StationDef("Tibbiyot texnikumi", -0.2f, -3.85f, Kind.Oqish, 40.08671, 65.36525),
                new StationDef("Maşinasozlik zavodi", -1.95f, -3.1f, Kind.Ish, 40.09129, 65.34678),
                new StationDef("Navoiyazot", -3.45f, -0.6f, Kind.Ish, 40.10947, 65.33480),
                new StationDef("Şahar şifoxonasi", 3.3f, -3.1f, Kind.Shifo, 40.09055, 65.39628),
                new StationDef("Yangiariq", -2.55f, 2.25f, Kind.Uy, 40.12899, 65.34309),
                new StationDef("Mirsaid Bahrom", -0.5f, 3.55f, Kind.Ziyorat, 40.14289, 65.36128),
                new StationDef("Karmana bozori", 0.6f, 3.8f, Kind.Bozor, 40.14184, 65.36561),
                new StationDef("Pedagogika instituti", 1.6f, -4.45f, Kind.Oqish, 40.08464, 65.38332),
                new StationDef("Kalovot", 1.8f, 3.7f, Kind.Uy, 40.14033, 65.38212),
                new StationDef("Varq", 4.25f, 2.65f, Kind.Uy, 40.13462, 65.40965),
                new StationDef("Talqoq", -2.65f, 3.55f, Kind.Uy, 40.14209, 65.33826),
                new StationDef("Vokzal", 2.8f, -4.8f, Kind.Ish, 40.07297, 65.39630),
                new StationDef("Navröz", 5.4f, -0.85f, Kind.Uy, 40.10509, 65.42882),
                new StationDef("Avtovokzal", -0.9f, 4.65f, Kind.Ish, 40.14805, 65.35572),
                new StationDef("Köhna qörğon", 0.2f, 4.9f, Kind.Uy, 40.15219, 65.36307),
                new StationDef("Tinçlik", -4.25f, -3f, Kind.Uy, 40.08871, 65.31985),
                new StationDef("Katta maçit", -3.9f, 2.95f, Kind.Uy, 40.13711, 65.32540),
                new StationDef("Özbekiston", 4.5f, -4.1f, Kind.Uy, 40.08131, 65.41495),
                new StationDef("Molbozor", -2f, 4.9f, Kind.Bozor, 40.15284, 65.34754),
                new StationDef("Narpay", 6.45f, -1.3f, Kind.Uy, 40.10139, 65.44200),
                new StationDef("Boğişamol bozori", 5.7f, -4.2f, Kind.Bozor, 40.07170, 65.43656),
                new StationDef("Uyrot", -5.1f, 3.55f, Kind.Uy, 40.14599, 65.30466),
                new StationDef("Navoiy GRES", -4.3f, 4.8f, Kind.Ish, 40.15804, 65.31439),
                new StationDef("Qizilqumsement", -5.35f, -5.5f, Kind.Ish, 40.05458, 65.29206)
            };
            // Zarafşon enters at (-40, 4.5) and steps up to y 5.5 at x -4.5. It runs east along
            // that row to x 6.5, north of each station in that x range, since none there rises
            // above 4.9. It then leaves on a diagonal to (48.5, -36.5), a leg of 42 on each axis.
            c.Water = new[] {
                new WaterDef("Zarafşon",0.46f,new[]{new P2(-40f,4.5f),new P2(-5.5f,4.5f),new P2(-4.5f,5.5f),new P2(6.5f,5.5f),new P2(48.5f,-36.5f)})
            };
            return c;
        }

        public static CityDef Nukus() {
            var c = new CityDef();
            c.Name = "Nukus";
            // The Center (0, 0.2) lies just north of Savitskiy muzeyi, the station at the origin.
            c.Center = new P2(0f, 0.2f);
            // Thirty-nine stations. Several names here, such as Orayliq bazar and Göne qala
            // bazari, use spellings that differ from other cities' Bozor names; the Kind argument,
            // not the name, carries the station's category.
            c.Stations = new[] {
                new StationDef("Savitskiy muzeyi", 0f, 0f, Kind.Ziyorat, 42.46544, 59.61306),
                new StationDef("TATU", 1f, -0.6f, Kind.Oqish, 42.46185, 59.62139),
                new StationDef("Orayliq bazar", -1.05f, -0.55f, Kind.Bozor, 42.46300, 59.60347),
                new StationDef("Res bolnitsa", 0.6f, 1.05f, Kind.Shifo, 42.47337, 59.61876),
                new StationDef("Mega Nukus", -1.1f, 0.6f, Kind.Bozor, 42.47175, 59.60300),
                new StationDef("108-burilma", 0.15f, -1.9f, Kind.Uy, 42.45037, 59.61450),
                new StationDef("Şimbay şayxana", -1.15f, 1.75f, Kind.Uy, 42.48097, 59.60011),
                new StationDef("Universitet", 1.45f, -1.8f, Kind.Oqish, 42.45173, 59.62811),
                new StationDef("Aeroport", 0.75f, 2.2f, Kind.Ish, 42.48191, 59.61737),
                new StationDef("Göne qala bazari", -2.4f, -0.3f, Kind.Bozor, 42.46329, 59.58789),
                new StationDef("NMPI", -2.4f, 0.85f, Kind.Oqish, 42.47141, 59.58769),
                new StationDef("Med kolledj", -0.35f, 2.6f, Kind.Oqish, 42.48901, 59.61025),
                new StationDef("Qosköl-1", 2.55f, -0.65f, Kind.Uy, 42.46031, 59.64022),
                new StationDef("Qum awil", 2.55f, 0.85f, Kind.Uy, 42.47237, 59.64067),
                new StationDef("Roddom", -2.45f, -1.45f, Kind.Shifo, 42.45474, 59.58659),
                new StationDef("Istiqlal parki", 0f, -3.05f, Kind.Ziyorat, 42.44112, 59.61308),
                new StationDef("Kardiologiya", 2.7f, -1.95f, Kind.Shifo, 42.44755, 59.64418),
                new StationDef("Vodokanal", -1.4f, 3.2f, Kind.Uy, 42.49297, 59.59469),
                new StationDef("Şorşa baba", -0.05f, 3.7f, Kind.Ziyorat, 42.49492, 59.60968),
                new StationDef("Temir jol vokzali", 2.35f, -3.05f, Kind.Ish, 42.43802, 59.64239),
                new StationDef("Botanika baği", -2.1f, -3.45f, Kind.Ziyorat, 42.43465, 59.58916),
                new StationDef("Ippodrom", 2.55f, 3.15f, Kind.Ziyorat, 42.49544, 59.64578),
                new StationDef("Pristan", -4.1f, -0.55f, Kind.Uy, 42.45976, 59.56238),
                new StationDef("Batis avtovokzal", -3.85f, -1.7f, Kind.Ish, 42.45020, 59.56533),
                new StationDef("Qosköl-4", 4.3f, -0.3f, Kind.Uy, 42.46250, 59.66920),
                new StationDef("Samanbay", -4.35f, 0.7f, Kind.Uy, 42.47242, 59.55480),
                new StationDef("Boz awil", -0.9f, -4.4f, Kind.Uy, 42.42227, 59.60153),
                new StationDef("Uzinköl", -1.05f, 4.4f, Kind.Uy, 42.50943, 59.59913),
                new StationDef("Taza bazar", 3.5f, -3f, Kind.Bozor, 42.43530, 59.65990),
                new StationDef("Tele oray", 0.35f, -4.6f, Kind.Uy, 42.41758, 59.61469),
                new StationDef("Taslaq", 0.55f, 4.75f, Kind.Uy, 42.51289, 59.62077),
                new StationDef("Qattiağar", -2.95f, 3.95f, Kind.Uy, 42.50732, 59.57068),
                new StationDef("Un zavodi", 2.55f, -4.5f, Kind.Ish, 42.41680, 59.65023),
                new StationDef("Qizketken avtobazari", 1.5f, -5.05f, Kind.Bozor, 42.40946, 59.63558),
                new StationDef("Xojan awil", -0.7f, 5.5f, Kind.Uy, 42.52540, 59.60151),
                new StationDef("Vodnik", -4.85f, -2.7f, Kind.Uy, 42.43518, 59.53843),
                new StationDef("Nawqanbağ", 0.45f, -5.75f, Kind.Uy, 42.40040, 59.62000),
                new StationDef("Arqa avtovokzal", 1.25f, 5.7f, Kind.Ish, 42.53224, 59.63274),
                new StationDef("Şadli", -1.35f, -5.85f, Kind.Uy, 42.39454, 59.59546)
            };
            // All three lines are linked. Qizketken starts at (-0.5, -6.5), the second point of
            // Tas arna. Tas arna starts at (-0.5, -7), a point Amudaryo lists between (40, -7) and
            // (-1, -7) on a straight run. Tas arna then ends at (0, 7.25), a vertex Qizketken
            // keeps on its straight diagonal from (-1.5, 5.75) to (32.75, 40). These bendless
            // vertices are where the other lines attach, so they cannot be dropped without leaving
            // an end off the line it meets.
            c.Water = new[] {
                new WaterDef("Qizketken",0.36f,new[]{new P2(-0.5f,-6.5f),new P2(-0.25f,-6.25f),new P2(-0.25f,-4.25f),new P2(-1f,-3.5f),new P2(-1f,-1.75f),new P2(-1.75f,-1f),new P2(-1.75f,2.25f),new P2(-2f,2.5f),new P2(-2f,4.25f),new P2(-1.5f,4.75f),new P2(-1.5f,5.75f),new P2(0f,7.25f),new P2(32.75f,40f)}),
                new WaterDef("Tas arna",0.3f,new[]{new P2(-0.5f,-7f),new P2(-0.5f,-6.5f),new P2(-0.75f,-6.25f),new P2(-0.75f,-5.5f),new P2(-1.5f,-4.75f),new P2(-1.5f,-3.25f),new P2(-3.5f,-1.25f),new P2(-3.5f,0f),new P2(-3.75f,0.25f),new P2(-3.75f,4f),new P2(-0.5f,7.25f),new P2(0f,7.25f)}),
                new WaterDef("Amudaryo",0.46f,new[]{new P2(40f,-7f),new P2(-0.5f,-7f),new P2(-1f,-7f),new P2(-2.25f,-5.75f),new P2(-2.25f,-5f),new P2(-4f,-3.25f),new P2(-4f,-2.75f),new P2(-4.75f,-2f),new P2(-4.75f,-1.25f),new P2(-5f,-1f),new P2(-5f,1.25f),new P2(-5.5f,1.75f),new P2(-6.25f,1.75f),new P2(-7.5f,3f),new P2(-40f,3f)})
            };
            return c;
        }

        public static CityDef Qarshi() {
            var c = new CityDef();
            // Display name with ş; All pairs it with id qarshi, which spells the same sound with
            // sh, so the name cannot be turned into the id by lowercasing.
            c.Name = "Qarşi";
            // The Center (0.2, -0.2) is near Yangi bozor, the station at the origin, but not on
            // it.
            c.Center = new P2(0.2f, -0.2f);
            // Forty-one stations. The two northernmost are Yerqörğon bozori at y 5.9 and Arabxona
            // at 5.4, and both sit north of the river's middle run at y 4.25 to 6.25.
            c.Stations = new[] {
                new StationDef("Yangi bozor", 0f, 0f, Kind.Bozor, 38.85205, 65.78738),
                new StationDef("Tuğruqxona", 0.9f, 0.7f, Kind.Shifo, 38.85331, 65.79288),
                new StationDef("Turon universiteti", -1.05f, 0.5f, Kind.Oqish, 38.85316, 65.78212),
                new StationDef("Geolog stadioni", -0.75f, -0.9f, Kind.Ziyorat, 38.84456, 65.78322),
                new StationDef("1-mikrorayon", 1.2f, -0.45f, Kind.Uy, 38.84930, 65.79454),
                new StationDef("Navoiy boği", 0.4f, -1.25f, Kind.Ziyorat, 38.84375, 65.78941),
                new StationDef("Mağzon", -1.8f, -0.35f, Kind.Uy, 38.84979, 65.77339),
                new StationDef("Kök gumbaz masjidi", 0.45f, 1.9f, Kind.Ziyorat, 38.86372, 65.79149),
                new StationDef("Motamsaro ona", -0.45f, -2f, Kind.Ziyorat, 38.83884, 65.78078),
                new StationDef("3-mikrorayon", 1.85f, -1.5f, Kind.Uy, 38.84135, 65.80440),
                new StationDef("4-mikrorayon", 0.65f, -2.45f, Kind.Uy, 38.83570, 65.79124),
                new StationDef("Haramjöy", -1f, 2.45f, Kind.Uy, 38.86766, 65.77937),
                new StationDef("QarDU", 2.65f, 0.85f, Kind.Oqish, 38.85755, 65.80887),
                new StationDef("Qarşi City", -1.85f, -2.2f, Kind.Uy, 38.83738, 65.77134),
                new StationDef("Kamandi", -3.05f, 0.35f, Kind.Uy, 38.85463, 65.76159),
                new StationDef("Eski şahar bozori", 1.65f, 2.6f, Kind.Bozor, 38.87034, 65.80183),
                new StationDef("Çarmgar", 0.55f, 3.1f, Kind.Uy, 38.87394, 65.79094),
                new StationDef("7-mikrorayon", -0.9f, -3.05f, Kind.Uy, 38.83411, 65.78132),
                new StationDef("Paxtazor", 1.85f, -2.75f, Kind.Uy, 38.83392, 65.80406),
                new StationDef("Markaziy stadion", 3f, -1.5f, Kind.Ziyorat, 38.83880, 65.81366),
                new StationDef("Böston", -3.05f, 1.6f, Kind.Uy, 38.86275, 65.76016),
                new StationDef("Oqtepa bozori", 1f, -3.55f, Kind.Bozor, 38.82977, 65.79463),
                new StationDef("Gulşan", 3.2f, 2.3f, Kind.Uy, 38.86983, 65.81793),
                new StationDef("Texnika universiteti", 3.05f, -2.65f, Kind.Oqish, 38.83503, 65.81154),
                new StationDef("Surxondaryo şohbekati", 0.1f, -4.25f, Kind.Ish, 38.82208, 65.78968),
                new StationDef("Vokzal", -1.2f, -4.25f, Kind.Ish, 38.82158, 65.77723),
                new StationDef("Qarşi köprigi", 2.6f, 3.65f, Kind.Ziyorat, 38.88620, 65.80984),
                new StationDef("Xonobod", 4.55f, 1.8f, Kind.Uy, 38.86631, 65.83289),
                new StationDef("Qaşteks", 2.75f, -4.05f, Kind.Ish, 38.82003, 65.81442),
                new StationDef("Otçopar", 5f, 0.35f, Kind.Uy, 38.85262, 65.83960),
                new StationDef("Bolalar şifoxonasi", 5.15f, -0.8f, Kind.Shifo, 38.84750, 65.83874),
                new StationDef("Viloyat şifoxonasi", 2f, 4.85f, Kind.Shifo, 38.88734, 65.80586),
                new StationDef("Xalqaro universitet", 4.9f, -2.1f, Kind.Oqish, 38.83449, 65.83711),
                new StationDef("Nasaf boği", -4.4f, 3.2f, Kind.Ziyorat, 38.87781, 65.74393),
                new StationDef("Sputnik", -4.4f, -3.35f, Kind.Uy, 38.82508, 65.74219),
                new StationDef("Aeroport", -1.5f, -5.35f, Kind.Ish, 38.81122, 65.77411),
                new StationDef("Mol bozor", 2.2f, -5.3f, Kind.Bozor, 38.80733, 65.81442),
                new StationDef("Yoğ zavodi", 0.6f, -5.75f, Kind.Ish, 38.80630, 65.79453),
                new StationDef("Yerqörğon bozori", 1.1f, 5.9f, Kind.Bozor, 38.89941, 65.80347),
                new StationDef("Boğobod", 6.65f, 0.5f, Kind.Uy, 38.85719, 65.86696),
                new StationDef("Arabxona", 4.8f, 5.4f, Kind.Uy, 38.90297, 65.84551)
            };
            // Qaşqadaryo enters from the north-west at (-41.25, 40) and comes down a diagonal of
            // 33.75 on each axis to (-7.5, 6.25). It crosses the north of the town in steps and
            // leaves due east along y 0, from (9.5, 0) to (40, 0). That last run stays east of
            // every station, the furthest being Boğobod at x 6.65.
            c.Water = new[] {
                new WaterDef("Qaşqadaryo",0.44f,new[]{new P2(-41.25f,40f),new P2(-7.5f,6.25f),new P2(-1.5f,6.25f),new P2(-0.25f,5f),new P2(0.75f,5f),new P2(1.5f,4.25f),new P2(4f,4.25f),new P2(5.25f,3f),new P2(6.5f,3f),new P2(9.5f,0f),new P2(40f,0f)})
            };
            return c;
        }

        public static CityDef Qoqon() {
            var c = new CityDef();
            // Display name with ö; All gives it id qoqon, so only the id form matches in ById.
            c.Name = "Qöqon";
            // The Center (0.3, 0.2) sits north-east of Jome masjidi, the station at the origin.
            c.Center = new P2(0.3f, 0.2f);
            // Thirty-nine stations. Some positions use two-decimal steps such as 0.66 and -1.18,
            // while others use steps of 0.05; nothing in the builders rounds or snaps them.
            c.Stations = new[] {
                new StationDef("Jome masjidi", 0f, 0f, Kind.Ziyorat, 40.53260, 70.94920),
                new StationDef("Norbötabiy madrasasi", 0.85f, 0.85f, Kind.Ziyorat, 40.53867, 70.95240),
                new StationDef("Dehqon bozori", 0.66f, -1.18f, Kind.Bozor, 40.52584, 70.95411),
                new StationDef("Gorgaz", -1.35f, -0.2f, Kind.Ish, 40.52987, 70.93815),
                new StationDef("1-şahar kasalxonasi", -0.15f, 1.5f, Kind.Shifo, 40.54022, 70.94548),
                new StationDef("Xudoyorxon Örda", -1.35f, 1f, Kind.Ziyorat, 40.53870, 70.93804),
                new StationDef("Buloqboşi", 1.8f, 0.15f, Kind.Uy, 40.53400, 70.96220),
                new StationDef("Şaldiramoq", -1.35f, -1.4f, Kind.Uy, 40.52485, 70.94025),
                new StationDef("Qöqon universiteti", -1.15f, 2.15f, Kind.Oqish, 40.54454, 70.93815),
                new StationDef("Zaynul Obidin masjidi", 1.5f, 1.95f, Kind.Ziyorat, 40.54501, 70.96354),
                new StationDef("Markaziy poliklinika", -0.35f, -2.5f, Kind.Shifo, 40.51807, 70.94685),
                new StationDef("Pedagogika instituti", -2.55f, -0.4f, Kind.Oqish, 40.53002, 70.92775),
                new StationDef("Hazrati Abbos masjidi", 1.92f, -1.82f, Kind.Ziyorat, 40.52077, 70.96548),
                new StationDef("Kökat bozori", -2.55f, 0.8f, Kind.Bozor, 40.53721, 70.92467),
                new StationDef("Urganjiboğ", 0.2f, 2.78f, Kind.Uy, 40.55087, 70.95095),
                new StationDef("TDTU filiali", 2.55f, 1.4f, Kind.Oqish, 40.54272, 70.97229),
                new StationDef("Qöqon savdo majmuasi", -1.55f, -2.55f, Kind.Bozor, 40.51835, 70.93657),
                new StationDef("Vokzal", -2.5f, -1.9f, Kind.Ish, 40.51901, 70.92847),
                new StationDef("Çarxiy bozori", -2.38f, 2.16f, Kind.Bozor, 40.54744, 70.92781),
                new StationDef("Toşkentliguzar", 3.34f, -0.7f, Kind.Uy, 40.52767, 70.97973),
                new StationDef("Indorama", 3.4f, 0.55f, Kind.Ish, 40.53783, 70.97832),
                new StationDef("Qatağon", 1.68f, -3.03f, Kind.Uy, 40.51130, 70.96462),
                new StationDef("Saodat", 2.55f, 2.55f, Kind.Uy, 40.54860, 70.97191),
                new StationDef("Yangi bozor", 1.55f, 3.33f, Kind.Bozor, 40.55655, 70.96379),
                new StationDef("Yoğ-moy kombinati", -3.65f, -0.7f, Kind.Ish, 40.52986, 70.91722),
                new StationDef("Bolalar sanatoriyasi", -3.7f, 0.45f, Kind.Shifo, 40.53475, 70.91555),
                new StationDef("Avtovokzal", -2.05f, 3.35f, Kind.Ish, 40.55660, 70.92928),
                new StationDef("Sanʼat instituti", -3.5f, 2f, Kind.Oqish, 40.54678, 70.91927),
                new StationDef("Aççiqköl", -3.75f, -1.9f, Kind.Uy, 40.52068, 70.91267),
                new StationDef("Afğonboğ", -2.76f, -3.33f, Kind.Uy, 40.50696, 70.92138),
                new StationDef("Ğoziyoğliq", -4.5f, 1.35f, Kind.Uy, 40.54139, 70.90888),
                new StationDef("Katta Ganjiravon", 0.51f, 4.79f, Kind.Uy, 40.57140, 70.95460),
                new StationDef("Yakkamulla", 2.87f, 4.06f, Kind.Uy, 40.56610, 70.98012),
                new StationDef("Turğoq", 4.96f, 0.68f, Kind.Uy, 40.53820, 71.00287),
                new StationDef("Gumayli", -3.14f, 3.92f, Kind.Uy, 40.56515, 70.91518),
                new StationDef("Qizilboğ", -0.49f, -5.77f, Kind.Uy, 40.48068, 70.94345),
                new StationDef("Danğara", -2.73f, 5.13f, Kind.Uy, 40.57894, 70.91696),
                new StationDef("Muqimiy", 3.18f, -5.56f, Kind.Uy, 40.47907, 70.98919),
                new StationDef("Ingiçka", -6.1f, -2.25f, Kind.Uy, 40.51375, 70.87760)
            };
            // Qöqonsoy lies wholly inside the map, from (-0.75, 1.5) to (0.5, -4.5). Its end is a
            // vertex of Katta Farğona kanali, which lists (0.5, -4.5) on its straight run from
            // (2.5, -4.5) to (-1.75, -4.5) so that the stream meets it. Söx rises from the south
            // along x -3 from (-3, -40), turns north-west and leaves on a 36-by-36 diagonal to
            // (-42.75, 40). It touches neither of the other lines.
            c.Water = new[] {
                new WaterDef("Qöqonsoy",0.28f,new[]{new P2(-0.75f,1.5f),new P2(-0.75f,-1.25f),new P2(0.5f,-2.5f),new P2(0.5f,-4.5f)}),
                new WaterDef("Katta Farğona kanali",0.44f,new[]{new P2(40f,-2.5f),new P2(4.5f,-2.5f),new P2(2.5f,-4.5f),new P2(0.5f,-4.5f),new P2(-1.75f,-4.5f),new P2(-2.5f,-5.25f),new P2(-5f,-5.25f),new P2(-39.75f,-40f)}),
                new WaterDef("Söx",0.36f,new[]{new P2(-3f,-40f),new P2(-3f,-4.5f),new P2(-6f,-1.5f),new P2(-6f,-0.5f),new P2(-6.75f,0.25f),new P2(-6.75f,4f),new P2(-42.75f,40f)})
            };
            return c;
        }

        public static CityDef Samarqand() {
            var c = new CityDef();
            c.Name = "Samarqand";
            // The Center (-0.3, 0) lies on the row of Registon, the station at the origin,
            // slightly to its west.
            c.Center = new P2(-0.3f, 0f);
            // Forty-three stations, tied with Toshkent for the longest list in the class. They run
            // from Xişrav at x -5.7 to Boqiy şahar at 5.9.
            c.Stations = new[] {
                new StationDef("Registon", 0f, 0f, Kind.Ziyorat, 39.65470, 66.97580),
                new StationDef("Siyob bozori", 0.35f, 1.2f, Kind.Bozor, 39.66279, 66.98053),
                new StationDef("Göri Amir", -0.35f, -1.2f, Kind.Ziyorat, 39.64863, 66.96902),
                new StationDef("Tibbiyot universiteti", -1.35f, -0.1f, Kind.Oqish, 39.65404, 66.95962),
                new StationDef("Şohi Zinda", 1.4f, 0.75f, Kind.Ziyorat, 39.66254, 66.98798),
                new StationDef("SamDTU klinikasi", -1.15f, 1.3f, Kind.Shifo, 39.66717, 66.96622),
                new StationDef("Universitet bulvari", -1.5f, -1.25f, Kind.Oqish, 39.64638, 66.96131),
                new StationDef("Işratxona", 1.3f, -1.6f, Kind.Ziyorat, 39.64307, 66.99100),
                new StationDef("Bolalar şifoxonasi", -0.4f, 2.2f, Kind.Shifo, 39.67340, 66.97317),
                new StationDef("Vino zavodi", -2.45f, -0.25f, Kind.Ish, 39.65366, 66.94955),
                new StationDef("Afrosiyob", 1.55f, 2f, Kind.Ziyorat, 39.66941, 66.99334),
                new StationDef("Yangi bozor", 2.45f, 1.25f, Kind.Bozor, 39.66329, 66.99653),
                new StationDef("Kaftarxona", 2.45f, -1.35f, Kind.Ish, 39.64373, 67.00002),
                new StationDef("Devori Köndalang", -1.75f, -2.5f, Kind.Uy, 39.63668, 66.95772),
                new StationDef("Harbiy gospital", -2.6f, -1.65f, Kind.Shifo, 39.64287, 66.94909),
                new StationDef("Boğişamol", -3f, 0.95f, Kind.Uy, 39.66169, 66.93638),
                new StationDef("Toşkent mahallasi", 3.2f, -0.35f, Kind.Uy, 39.65146, 67.01016),
                new StationDef("Möliyon", 0.95f, -3.1f, Kind.Uy, 39.63067, 66.98709),
                new StationDef("Qavola", -0.4f, -3.4f, Kind.Uy, 39.62639, 66.97336),
                new StationDef("Geofizika", 0.9f, 3.4f, Kind.Uy, 39.68365, 66.98656),
                new StationDef("Aziz bozor", -2.9f, 2.1f, Kind.Bozor, 39.67047, 66.93638),
                new StationDef("Motrid", -1.05f, 3.5f, Kind.Uy, 39.68091, 66.96402),
                new StationDef("Rustam", 2.35f, -2.8f, Kind.Uy, 39.63075, 67.00226),
                new StationDef("Soğdiyona", -3.7f, 0f, Kind.Uy, 39.65530, 66.92278),
                new StationDef("Uluğbek rasadxonasi", 2.75f, 2.55f, Kind.Ziyorat, 39.67521, 67.00554),
                new StationDef("Panjob", -3.7f, -1.3f, Kind.Uy, 39.64049, 66.93165),
                new StationDef("Arxitektura-quriliş", -3.1f, -2.7f, Kind.Oqish, 39.63197, 66.94101),
                new StationDef("Xöja Ahror Vali", -1.85f, -3.85f, Kind.Ziyorat, 39.61879, 66.95354),
                new StationDef("Mikrorayon", -4.3f, 1f, Kind.Uy, 39.66176, 66.92150),
                new StationDef("Pulimuğob", 4.05f, -1.8f, Kind.Uy, 39.63820, 67.02378),
                new StationDef("Pedagogika instituti", -4.05f, 2.15f, Kind.Oqish, 39.67179, 66.92147),
                new StationDef("Aeroport", 1.4f, 4.4f, Kind.Ish, 39.69619, 66.99112),
                new StationDef("Xöja Abdi Berun", -0.45f, -4.6f, Kind.Ziyorat, 39.61075, 66.97500),
                new StationDef("Vokzal", -3.55f, 3.2f, Kind.Ish, 39.68596, 66.92900),
                new StationDef("SamAvto", -4.95f, -0.15f, Kind.Ish, 39.64985, 66.90907),
                new StationDef("Qavçinon", 1f, -4.9f, Kind.Uy, 39.60374, 66.98901),
                new StationDef("Sartepa", -4.55f, -2.1f, Kind.Uy, 39.63478, 66.91929),
                new StationDef("Yangiobod", -2.7f, 4.6f, Kind.Uy, 39.69874, 66.94149),
                new StationDef("Konigil", 5.4f, 1.15f, Kind.Uy, 39.66555, 67.04165),
                new StationDef("Family Park", -5.45f, 1.25f, Kind.Bozor, 39.66302, 66.90803),
                new StationDef("Lift zavodi", -5.15f, 2.5f, Kind.Ish, 39.68233, 66.90915),
                new StationDef("Xişrav", -5.7f, -1f, Kind.Uy, 39.63784, 66.88642),
                new StationDef("Boqiy şahar", 5.9f, 0f, Kind.Ziyorat, 39.65384, 67.06127)
            };
            // Siyob starts at (5, 0.75), inside the east of the map near Konigil at (5.4, 1.15),
            // so its start is an open end rather than a map edge. It runs west along y 2.75 and
            // leaves north-west to (-40.75, 40). Darğom enters at (40, -6.25) south of each
            // station, climbs north-west and leaves due west along y 1 to (-40, 1). The two lines
            // share no point.
            c.Water = new[] {
                new WaterDef("Siyob",0.3f,new[]{new P2(5f,0.75f),new P2(4f,1.75f),new P2(2.75f,1.75f),new P2(1.75f,2.75f),new P2(-1.5f,2.75f),new P2(-2.75f,4f),new P2(-4.75f,4f),new P2(-40.75f,40f)}),
                new WaterDef("Darğom",0.42f,new[]{new P2(40f,-6.25f),new P2(1.5f,-6.25f),new P2(0.75f,-5.5f),new P2(-1.25f,-5.5f),new P2(-1.75f,-5f),new P2(-2.5f,-5f),new P2(-3.25f,-4.25f),new P2(-4f,-4.25f),new P2(-4f,-3.5f),new P2(-4.5f,-3f),new P2(-6.25f,-1.25f),new P2(-6.25f,-0.5f),new P2(-7.25f,0.5f),new P2(-7.25f,1f),new P2(-40f,1f)})
            };
            return c;
        }

        public static CityDef Termiz() {
            var c = new CityDef();
            c.Name = "Termiz";
            // The Center is the origin, but no station in this city sits at (0, 0); the first one,
            // Yubileyniy, is at (0.3, 0.3).
            c.Center = new P2(0f, 0f);
            // Forty-two stations. The western group of Hakim at-Termiziy at x -6.8, Fayoztepa at
            // -6.5 and Pedagogika instituti at -5.75 sits apart from the rest, which go no further
            // west than Zurmala at -4.35.
            c.Stations = new[] {
                new StationDef("Yubileyniy", 0.3f, 0.3f, Kind.Bozor, 37.23861, 67.28175),
                new StationDef("TerDU", 1.05f, -0.55f, Kind.Oqish, 37.23307, 67.28675),
                new StationDef("Bolalar şifoxonasi", -0.45f, 1.15f, Kind.Shifo, 37.24284, 67.27661),
                new StationDef("Viloyat hokimligi", -0.55f, -1.25f, Kind.Ish, 37.22941, 67.27570),
                new StationDef("Arxeologiya muzeyi", 0.65f, 1.4f, Kind.Ziyorat, 37.24427, 67.28265),
                new StationDef("Alpomiş", 1.75f, 1f, Kind.Uy, 37.24189, 67.29535),
                new StationDef("Navröz", -1.45f, 1.65f, Kind.Uy, 37.24636, 67.26867),
                new StationDef("Guliraʼno", 1.7f, -1.5f, Kind.Uy, 37.22661, 67.29399),
                new StationDef("Turon", -2.3f, 0.25f, Kind.Uy, 37.23737, 67.25875),
                new StationDef("Şodlik", -1.6f, -1.75f, Kind.Uy, 37.22333, 67.26774),
                new StationDef("Muhandislik", 2.45f, 0.1f, Kind.Oqish, 37.23562, 67.30377),
                new StationDef("Tibbiyot akademiyasi", 0.55f, -2.5f, Kind.Oqish, 37.21989, 67.28404),
                new StationDef("Vokzal", 0.7f, 2.55f, Kind.Ish, 37.25114, 67.28607),
                new StationDef("Yulduz", 1.75f, 2.15f, Kind.Uy, 37.24841, 67.29413),
                new StationDef("Guliston", 2.7f, -1f, Kind.Uy, 37.22976, 67.30369),
                new StationDef("Viloyat şifoxonasi", -1.4f, -2.85f, Kind.Shifo, 37.21449, 67.26799),
                new StationDef("Saxovat", -3.4f, 0.05f, Kind.Uy, 37.23806, 67.25166),
                new StationDef("Quriliş bozori", 2.6f, -2.2f, Kind.Bozor, 37.22038, 67.30142),
                new StationDef("Perinatal markaz", 3.55f, 0f, Kind.Shifo, 37.23795, 67.30822),
                new StationDef("Yaşil dunyo", 2.9f, 2.05f, Kind.Bozor, 37.24764, 67.30898),
                new StationDef("Murçbobo masjidi", 0.3f, -3.6f, Kind.Ziyorat, 37.20787, 67.28263),
                new StationDef("Farovon", 3.5f, 1.1f, Kind.Uy, 37.24272, 67.31145),
                new StationDef("Jöyjangal", 2f, -3.15f, Kind.Uy, 37.21497, 67.29828),
                new StationDef("Kokildor ota", 2f, 3.25f, Kind.Ziyorat, 37.26039, 67.29858),
                new StationDef("Hayvonot boği", -2.55f, -2.9f, Kind.Ziyorat, 37.21499, 67.25753),
                new StationDef("Dehqon bozori", -0.8f, -3.8f, Kind.Bozor, 37.21153, 67.27529),
                new StationDef("Qirqqiz", 1.1f, 4f, Kind.Ziyorat, 37.26662, 67.29),
                new StationDef("Qahramon", -2.8f, 3.2f, Kind.Uy, 37.26155, 67.25171),
                new StationDef("Nurli kelajak", 1.3f, -4.1f, Kind.Uy, 37.20560, 67.29423),
                new StationDef("Avtovokzal", -4.25f, 1.65f, Kind.Ish, 37.24919, 67.23767),
                new StationDef("Sulton Saodat", 3.1f, 3.45f, Kind.Ziyorat, 37.26311, 67.30940),
                new StationDef("Mol bozor", 4.7f, 0.2f, Kind.Bozor, 37.23637, 67.32562),
                new StationDef("Pattakesar", 0.35f, -4.75f, Kind.Uy, 37.20111, 67.28361),
                new StationDef("Manguzar", 4.6f, 1.45f, Kind.Uy, 37.24709, 67.32422),
                new StationDef("Namuna", 2.25f, 4.35f, Kind.Uy, 37.26995, 67.30183),
                new StationDef("Daryo porti", 2.4f, -4.35f, Kind.Ish, 37.19803, 67.30104),
                new StationDef("Zurmala", -4.35f, 3.25f, Kind.Ziyorat, 37.26397, 67.23237),
                new StationDef("Aeroport", 3.4f, 4.9f, Kind.Ish, 37.28092, 67.31883),
                new StationDef("Yangiariq", 6.25f, 4f, Kind.Uy, 37.27891, 67.36319),
                new StationDef("Hakim at-Termiziy", -6.8f, 3.05f, Kind.Ziyorat, 37.26587, 67.18920),
                new StationDef("Fayoztepa", -6.5f, 4.4f, Kind.Ziyorat, 37.28622, 67.18796),
                new StationDef("Pedagogika instituti", -5.75f, 5.8f, Kind.Oqish, 37.30322, 67.19643)
            };
            // Surxondaryo ends at (3.25, -4.25), a vertex Amudaryo keeps on its straight diagonal
            // from (4, -3.5) to (1.75, -5.75), so that is where the two join. Amudaryo enters at
            // (40, 30.5) on a 34-by-34 diagonal to (6, -3.5) and wraps round the south and west of
            // the town. It leaves straight north along x -7, from (-7, 4.75) to (-7, 40).
            c.Water = new[] {
                new WaterDef("Amudaryo",0.46f,new[]{new P2(40f,30.5f),new P2(6f,-3.5f),new P2(4f,-3.5f),new P2(3.25f,-4.25f),new P2(1.75f,-5.75f),new P2(-2.25f,-5.75f),new P2(-3.75f,-4.25f),new P2(-3.75f,-3.5f),new P2(-4.75f,-2.5f),new P2(-4.75f,-1.75f),new P2(-5.25f,-1.25f),new P2(-5.25f,-0.5f),new P2(-5.75f,0f),new P2(-5.75f,1.25f),new P2(-7.5f,3f),new P2(-7.5f,4.25f),new P2(-7f,4.75f),new P2(-7f,40f)}),
                new WaterDef("Surxondaryo",0.34f,new[]{new P2(41f,40f),new P2(5.25f,4.25f),new P2(5.25f,0f),new P2(4.75f,-0.5f),new P2(3.75f,-0.5f),new P2(3.25f,-1f),new P2(3.25f,-4.25f)})
            };
            return c;
        }

        public static CityDef Toshkent() {
            var c = new CityDef();
            // Display name with ş; All pairs it with id toshkent, which spells that sound as sh.
            c.Name = "Toşkent";
            // The Center (-0.4, -0.2) lies south-west of Amir Temur xiyoboni, the station at the
            // origin.
            c.Center = new P2(-0.4f, -0.2f);
            // Forty-three stations. Latitudes and longitudes are given with four or five decimals,
            // such as 41.3112 against 41.31539. StationDef receives them as written, and nothing
            // here pads or rounds them. The trailing comma after the last entry adds no element.
            c.Stations = new[] {
                new StationDef("Amir Temur xiyoboni", 0f, 0f, Kind.Ziyorat, 41.3112, 69.2798),
                new StationDef("Oloy bozori", 0.15f, 1.15f, Kind.Bozor, 41.3188, 69.2851),
                new StationDef("Mustaqillik maydoni", -1.05f, 0.5f, Kind.Ziyorat, 41.31539, 69.26744),
                new StationDef("Şarqşunoslik", -0.4f, -1.2f, Kind.Oqish, 41.2985, 69.2746),
                new StationDef("Vokzal", 1f, -1.8f, Kind.Ish, 41.2933, 69.2877),
                new StationDef("Kardiologiya markazi", 1.25f, 1.5f, Kind.Shifo, 41.32404, 69.30014),
                new StationDef("Maşinasozlar", 1.85f, -1f, Kind.Uy, 41.2990, 69.3051),
                new StationDef("Beşyoğoç", -1.75f, -0.8f, Kind.Uy, 41.30476, 69.25076),
                new StationDef("Toşkent City", -2.35f, 0.25f, Kind.Ish, 41.31541, 69.24816),
                new StationDef("Bodomzor", 0.3f, 2.4f, Kind.Uy, 41.3372, 69.2846),
                new StationDef("Parkent bozori", 2.7f, 0.1f, Kind.Bozor, 41.31460, 69.32290),
                new StationDef("Sebzor", -1.7f, 1.85f, Kind.Uy, 41.33478, 69.24943),
                new StationDef("Rakat", -2.25f, -1.85f, Kind.Uy, 41.29, 69.2458),
                new StationDef("Teleminora", 0f, 3.55f, Kind.Ziyorat, 41.34570, 69.28480),
                new StationDef("Çorsu", -2.85f, 1.3f, Kind.Bozor, 41.3262, 69.2365),
                new StationDef("Hazrati Imom", -2.7f, 2.45f, Kind.Ziyorat, 41.33730, 69.24010),
                new StationDef("Buyuk Ipak Yöli", 3.1f, 1.2f, Kind.Uy, 41.32611, 69.32856),
                new StationDef("Botanika boği", 2.2f, 2.9f, Kind.Oqish, 41.34749, 69.31463),
                new StationDef("Novza", -3.55f, -1.5f, Kind.Uy, 41.2919, 69.2236),
                new StationDef("Inha universiteti", 3.4f, 2.35f, Kind.Oqish, 41.3382, 69.33528),
                new StationDef("Aeroport", -0.6f, -3.75f, Kind.Ish, 41.2620, 69.2671),
                new StationDef("Töqimaçi", -1.8f, -3.85f, Kind.Ish, 41.26534, 69.24980),
                new StationDef("Yunusobod bozori", 1f, 4.3f, Kind.Bozor, 41.36460, 69.29090),
                new StationDef("Yaşnobod", 3.75f, -1.35f, Kind.Uy, 41.29760, 69.34980),
                new StationDef("Şayx Zayniddin", -4.45f, 1f, Kind.Ziyorat, 41.324, 69.2034),
                new StationDef("Qorasuv", 4.9f, 0.85f, Kind.Uy, 41.32660, 69.35870),
                new StationDef("Yangiobod bozori", 4.9f, -1.5f, Kind.Bozor, 41.2913, 69.3588),
                new StationDef("Tez yordam markazi", -3.45f, -3.05f, Kind.Shifo, 41.26880, 69.21740),
                new StationDef("Qöyliq", 1.15f, -4.7f, Kind.Uy, 41.24860, 69.30100),
                new StationDef("Yunusobod", -0.15f, 4.9f, Kind.Uy, 41.37640, 69.27730),
                new StationDef("Çilonzor", -4.5f, -2.45f, Kind.Uy, 41.2744, 69.2050),
                new StationDef("Milliy universitet", -4.3f, 2.75f, Kind.Oqish, 41.34990, 69.20250),
                new StationDef("Qoraqamiş", -3.6f, 3.85f, Kind.Uy, 41.36400, 69.21470),
                new StationDef("Farhod bozori", -5.3f, -1.6f, Kind.Bozor, 41.28530, 69.18900),
                new StationDef("Feruza", 4.55f, 3.15f, Kind.Uy, 41.3556, 69.3639),
                new StationDef("Rohat", 4.4f, -3.05f, Kind.Uy, 41.26530, 69.36480),
                new StationDef("Qöyliq bozori", 2.3f, -4.9f, Kind.Bozor, 41.23650, 69.32960),
                new StationDef("Avtovokzal", -4.3f, -3.85f, Kind.Ish, 41.25772, 69.19312),
                new StationDef("Uçtepa", -6.15f, -0.45f, Kind.Uy, 41.30436, 69.16031),
                new StationDef("Tibbiyot akademiyasi", -5.35f, 3.25f, Kind.Shifo, 41.35820, 69.17650),
                new StationDef("TTZ", 5.9f, 2.6f, Kind.Ish, 41.35098, 69.39496),
                new StationDef("Sergeli", -3.5f, -5.7f, Kind.Uy, 41.22060, 69.20880),
                new StationDef("Abu Sahiy", -5.75f, -3.7f, Kind.Bozor, 41.24160, 69.16460),
            };
            // Bözsuv appears as two WaterDefs with the same name, and no point joins them: the
            // first ends at (-3.75, 3) and the second starts at (-3.75, 0.75). Anhor starts at
            // (-0.5, 3), a bendless vertex on the first piece, and ends at (-7.25, -4.25), the
            // second piece's third point. Salor starts at (3.5, 5), the first piece's second
            // point. Qorasuv ends at (0, -4.25), which no other line lists. Çirçiq runs a 36-unit
            // diagonal to (4.25, -4), steps to (4, -4), then takes another 36-unit diagonal to
            // (-32, -40).
            c.Water = new[] {
                new WaterDef("Bözsuv",0.42f,new[]{new P2(38.5f,40f),new P2(3.5f,5f),new P2(1.5f,3f),new P2(-0.5f,3f),new P2(-3.75f,3f)}),
                new WaterDef("Bözsuv",0.42f,new[]{new P2(-3.75f,0.75f),new P2(-7.25f,-2.75f),new P2(-7.25f,-4.25f),new P2(-40f,-37f)}),
                new WaterDef("Anhor",0.3f,new[]{new P2(-0.5f,3f),new P2(-0.5f,2f),new P2(-1.75f,0.75f),new P2(-1.75f,0f),new P2(-2.5f,-0.75f),new P2(-2.5f,-1.25f),new P2(-5.5f,-4.25f),new P2(-7.25f,-4.25f)}),
                new WaterDef("Salor",0.34f,new[]{new P2(3.5f,5f),new P2(4.25f,4.25f),new P2(4.25f,4f),new P2(2.25f,2f),new P2(2.25f,1.75f),new P2(1.75f,1.25f),new P2(1.75f,0.25f),new P2(1.25f,-0.25f),new P2(1.25f,-0.75f),new P2(-1.25f,-3.25f),new P2(-2.5f,-3.25f),new P2(-39.25f,-40f)}),
                new WaterDef("Qorasuv",0.3f,new[]{new P2(40f,37.5f),new P2(5.25f,2.75f),new P2(5.25f,2f),new P2(4f,0.75f),new P2(4f,-0.75f),new P2(3.5f,-0.75f),new P2(1f,-3.25f),new P2(1f,-3.75f),new P2(0.5f,-4.25f),new P2(0f,-4.25f)}),
                new WaterDef("Çirçiq",0.46f,new[]{new P2(40f,31.75f),new P2(4.25f,-4f),new P2(4f,-4f),new P2(-32f,-40f)}),
            };
            return c;
        }

        public static CityDef Xiva() {
            var c = new CityDef();
            // The name covers two towns, and All gives it the short id xiva.
            c.Name = "Xiva-Urganç";
            // Unlike every other builder, the Center lies far from the origin, at (-5.3, -4.6). It
            // sits near Boğça darvoza at (-5.22, -4.21), the first station in the array.
            c.Center = new P2(-5.3f, -4.6f);
            // Thirty-eight stations in two groups. Those around the Center mostly lie between x
            // -7.72 and -3.72 and y -5.88 and -1.25, while another group lies to the north-east at
            // about x 0.6 to 7.6 and y 0.8 to 5.9. The map here is not a uniform scaling of the
            // coordinates. Pirnaxos at x -0.79 has longitude 60.43255 and Parçanxos at x -2.08 has
            // 60.43701, so their map order is the reverse of their longitude order.
            c.Stations = new[] {
                new StationDef("Boğça darvoza", -5.22f, -4.21f, Kind.Ziyorat, 41.38160, 60.36122),
                new StationDef("Toş darvoza", -5.44f, -5.70f, Kind.Ziyorat, 41.37486, 60.35971),
                new StationDef("Kalta Minor", -6.35f, -5.00f, Kind.Ziyorat, 41.37835, 60.35798),
                new StationDef("Nurullaboy saroyi", -6.32f, -3.85f, Kind.Ziyorat, 41.38278, 60.35652),
                new StationDef("Xiva vokzali", -3.72f, -4.85f, Kind.Ish, 41.37715, 60.37660),
                new StationDef("Xorazm gilamlari", -4.23f, -5.88f, Kind.Ish, 41.37246, 60.37354),
                new StationDef("Xiva dehqon bozori", -4.44f, -2.83f, Kind.Bozor, 41.39565, 60.36988),
                new StationDef("Turizm texnikumi", -5.53f, -2.47f, Kind.Oqish, 41.39300, 60.36028),
                new StationDef("Markaziy kasalxona", -6.67f, -2.65f, Kind.Shifo, 41.38988, 60.35173),
                new StationDef("Maʼmun universiteti", -7.54f, -5.83f, Kind.Oqish, 41.36806, 60.33921),
                new StationDef("Daşyoq bozori", -7.72f, -3.12f, Kind.Bozor, 41.39003, 60.34510),
                new StationDef("Tozaqiyot", -5.43f, -1.25f, Kind.Uy, 41.41067, 60.35992),
                new StationDef("Ogahiy ijod maktabi", -6.59f, -1.34f, Kind.Oqish, 41.40692, 60.35411),
                new StationDef("Pirnaxos", -0.79f, -5.71f, Kind.Uy, 41.36425, 60.43255),
                new StationDef("Parçanxos", -2.08f, -0.45f, Kind.Uy, 41.43688, 60.43701),
                new StationDef("Qoramon", -1.67f, 2.47f, Kind.Uy, 41.51216, 60.47553),
                new StationDef("Qöşköpir", -6.23f, 4.19f, Kind.Uy, 41.53372, 60.35191),
                new StationDef("Ustalar", -0.72f, 3.22f, Kind.Uy, 41.52543, 60.50257),
                new StationDef("Ğoybu", 3.45f, 1.09f, Kind.Uy, 41.52014, 60.60910),
                new StationDef("Yangiariq", 5.1f, -5.87f, Kind.Uy, 41.36677, 60.60598),
                new StationDef("Yoğ-moy zavodi", 3.59f, 2.3f, Kind.Ish, 41.53307, 60.62274),
                new StationDef("Taxta bozor", 4.67f, 0.84f, Kind.Bozor, 41.52688, 60.63347),
                new StationDef("Hidoyat", 0.65f, 5.25f, Kind.Uy, 41.57224, 60.56324),
                new StationDef("Qorovul", 1.97f, 4.73f, Kind.Uy, 41.56009, 60.58444),
                new StationDef("Urganç universiteti", 2.92f, 4.07f, Kind.Oqish, 41.55551, 60.60525),
                new StationDef("Urganç vokzali", 4.69f, 1.99f, Kind.Ish, 41.53650, 60.63215),
                new StationDef("Urganç dehqon bozori", 4.05f, 3.86f, Kind.Bozor, 41.55316, 60.62153),
                new StationDef("Islomobod", 1.73f, 5.88f, Kind.Uy, 41.57892, 60.58505),
                new StationDef("Şarq bozori", 5.64f, 2.65f, Kind.Bozor, 41.54116, 60.63700),
                new StationDef("Olimpiya stadioni", 2.88f, 5.79f, Kind.Ziyorat, 41.56651, 60.60424),
                new StationDef("Bolalar kasalxonasi", 3.83f, 5.04f, Kind.Shifo, 41.56676, 60.62753),
                new StationDef("Viloyat kasalxonasi", 4.97f, 4.56f, Kind.Shifo, 41.55936, 60.63462),
                new StationDef("Bobur", 6.81f, 2.34f, Kind.Uy, 41.53736, 60.66425),
                new StationDef("Yangiobod", 7.61f, 1.51f, Kind.Uy, 41.53202, 60.67915),
                new StationDef("TATU filiali", 4.73f, 5.75f, Kind.Oqish, 41.57017, 60.63197),
                new StationDef("Binokor", 6.38f, 4.18f, Kind.Uy, 41.55802, 60.66409),
                new StationDef("Oq oltin", 7.50f, 3.87f, Kind.Uy, 41.55707, 60.68775),
                new StationDef("Aeroport", 5.93f, 5.88f, Kind.Ish, 41.58109, 60.64477)
            };
            // Both lines cross the map on long diagonals. Polvonyop enters at (40, -34.5), runs
            // 31.75 on each axis to (8.25, -2.75) and leaves west along y -4 to (-40, -4). Şovot
            // kanali enters at (43.5, -33.5), bends at (6.75, 3.25) and leaves north-west from
            // (1.25, 5.5) to (-33.25, 40). They share no point.
            c.Water = new[] {
                new WaterDef("Polvonyop",0.4f,new[]{new P2(40f,-34.5f),new P2(8.25f,-2.75f),new P2(6.25f,-2.75f),new P2(5f,-1.5f),new P2(0.5f,-1.5f),new P2(-2.25f,-4.25f),new P2(-4f,-4.25f),new P2(-5f,-3.25f),new P2(-7f,-3.25f),new P2(-7.75f,-4f),new P2(-40f,-4f)}),
                new WaterDef("Şovot kanali",0.44f,new[]{new P2(43.5f,-33.5f),new P2(6.75f,3.25f),new P2(2.5f,3.25f),new P2(1.25f,4.50f),new P2(1.25f,5.50f),new P2(-33.25f,40f)})
            };
            return c;
        }

        /// <summary>
        /// Builds all fourteen cities anew on each call and returns them in the order listed, which
        /// differs from the builders' order in the file: Toshkent comes first and Guliston last.
        /// Each entry passes a builder's result straight into With, so ids and rules exist only in
        /// this list. A builder left out of it would be unreachable through All and ById.
        /// </summary>
        public static CityDef[] All() {
            // Only toshkent sets Bridges and Growth; the other thirteen set Demand alone, so their
            // other CityRules members keep whatever defaults CityRules declares. Demand runs from
            // 0.9 for toshkent to 1.46 for guliston, but the list is not ordered by it: fargona at
            // 1.25 comes before xiva at 1.07, and nukus and jizzax share 1.26. The fourteen ids
            // are distinct lowercase ASCII strings, and ById depends on that because it returns
            // the first match.
            return new[] {
                With(Toshkent(), "toshkent", new CityRules{Demand=0.9f, Bridges=4, Growth=0.9f}),
                With(Qoqon(), "qoqon", new CityRules{Demand=1.08f}),
                With(Samarqand(), "samarqand", new CityRules{Demand=1.03f}),
                With(Buxoro(), "buxoro", new CityRules{Demand=0.98f}),
                With(Namangan(), "namangan", new CityRules{Demand=1.01f}),
                With(Andijon(), "andijon", new CityRules{Demand=1.04f}),
                With(Fargona(), "fargona", new CityRules{Demand=1.25f}),
                With(Xiva(), "xiva", new CityRules{Demand=1.07f}),
                With(Nukus(), "nukus", new CityRules{Demand=1.26f}),
                With(Qarshi(), "qarshi", new CityRules{Demand=1.17f}),
                With(Termiz(), "termiz", new CityRules{Demand=1.18f}),
                With(Navoiy(), "navoiy", new CityRules{Demand=1.18f}),
                With(Jizzax(), "jizzax", new CityRules{Demand=1.26f}),
                With(Guliston(), "guliston", new CityRules{Demand=1.46f})
            };
        }

        /// <summary>
        /// Calls All, so each lookup rebuilds all fourteen cities and returns an instance no other
        /// caller holds. Two lookups of the same id yield two separate objects, and a change to one
        /// does not show in the other.
        /// </summary>
        public static CityDef ById(string id) {
            // String == compares contents ordinally and case-sensitively. Only the exact lowercase
            // id matches, so Toshkent, TOSHKENT or the display name Toşkent all fall through, and
            // the loop stops at the first match.
            foreach (var c in All()) if (c.Id == id) return c;
            // Reached when no id matches. A null id also ends here, because With gives each listed
            // city a non-null literal id and string == with exactly one null side is false.
            // Callers must therefore handle a null result.
            return null;
        }

        /// <summary>
        /// Sets Id and Rules on the instance it is given and returns that same instance, so it only
        /// suits cities fresh from a builder. The builders never set Id or Rules themselves, so a
        /// CityDef taken straight from a builder such as Andijon() has no Id and default Rules
        /// until it passes through here.
        /// </summary>
        static CityDef With(CityDef city, string id, CityRules rules) {
            // Overwrites whatever Id the city already had. Distinct ids across cities come only
            // from the literals passed in All, and ById returns the first city whose Id matches.
            city.Id = id;
            // Replaces Rules as a whole rather than merging. A CityRules created with only Demand
            // set carries its type's own defaults for the other members into the city.
            city.Rules = rules;
            // Returning the same object lets All call With inline, one expression per element of
            // its array initializer.
            return city;
        }
    }
}
