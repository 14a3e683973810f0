-- Every database file (KCCommun.dat, data\record*.mdb, bakout\record*.mdb) is made from this script.
create table userdb(id integer primary key autoincrement, Uname text, Upass text);
insert into userdb(Uname, Upass) values('admin', '21232F297A57A5A743894A0E4A801FC3');
create table cha0(id integer primary key autoincrement, pv real, addr integer, channel integer, MeterId integer, pvdate text, uname text);
create table cha1(id integer primary key autoincrement, pv real, addr integer, channel integer, MeterId integer, pvdate text, uname text);
create table cha2(id integer primary key autoincrement, pv real, addr integer, channel integer, MeterId integer, pvdate text, uname text);
create table cha3(id integer primary key autoincrement, pv real, addr integer, channel integer, MeterId integer, pvdate text, uname text);
create table cha4(id integer primary key autoincrement, pv real, addr integer, channel integer, MeterId integer, pvdate text, uname text);
create table cha5(id integer primary key autoincrement, pv real, addr integer, channel integer, MeterId integer, pvdate text, uname text);
create table cha6(id integer primary key autoincrement, pv real, addr integer, channel integer, MeterId integer, pvdate text, uname text);
create table cha7(id integer primary key autoincrement, pv real, addr integer, channel integer, MeterId integer, pvdate text, uname text);
create table log(id integer primary key autoincrement, Message text(100), Mdate text default (datetime('now', 'localtime')));
create table ProgList(id integer primary key autoincrement, metertype integer, prodate text, remarks text, used integer default 0);
create table ProgTxt(id integer primary key autoincrement, Pid integer, Cname text, Ccmd integer, Cvalue integer);
